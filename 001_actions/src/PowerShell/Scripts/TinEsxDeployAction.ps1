# TIN: deploys a TIN node on the ESX host: imports the appliance at LocalPath as SourceVm onto VmHost and DataStore,
# starts it and checks that the guest account can log in.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinEsxHelper.ps1')
Connect-TinEsx $action.EsxServer $action.User $action.Password

$vm = Get-VM -Name $action.SourceVm -ErrorAction SilentlyContinue
if (-not $vm) {
    $vm = Import-VApp -Source $action.LocalPath -VMHost (Get-VMHost -Name $action.VmHost) -Datastore (Get-Datastore -Name $action.DataStore) -Name $action.SourceVm
}
if ($vm.PowerState -ne 'PoweredOn') { $vm = Start-VM -VM $vm }
Wait-Tools -VM $vm -TimeoutSeconds 600 | Out-Null
Invoke-VMScript -VM $vm -ScriptText 'hostname' -GuestUser $action.GuestUser -GuestPassword $action.GuestPassword | Out-Null

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = $vm.Name
$result.State = 'Passed'
$result
