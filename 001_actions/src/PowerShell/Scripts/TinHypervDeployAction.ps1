# TIN: deploys a TIN node on the Hyper-V host: copies the virtual disk SrcPath to DestPath, creates the VM VmName on it
# (generation 2, MemoryMb, on the switch SwitchName), starts it and checks that the guest account can log in.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinHypervHelper.ps1')

Copy-Item -Path $action.SrcPath -Destination $action.DestPath -Force
$vm = New-VM -Name $action.VmName -Generation 2 -MemoryStartupBytes ($action.MemoryMb * 1MB) -VHDPath $action.DestPath -SwitchName $action.SwitchName
Start-VM -VM $vm
$credential = Get-TinGuestCredential $action.GuestUser $action.GuestPassword
$deadline = (Get-Date).AddMinutes(10)
while ($true) {
    try { Invoke-Command -VMName $action.VmName -Credential $credential -ScriptBlock { hostname } -ErrorAction Stop | Out-Null; break }
    catch { if ((Get-Date) -gt $deadline) { throw } ; Start-Sleep -Seconds 10 }
}

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = $vm.Name
$result.State = 'Passed'
$result
