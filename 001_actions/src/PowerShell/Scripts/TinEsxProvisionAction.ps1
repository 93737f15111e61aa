# TIN: runs the script files (.ps1 or .sh, relative to the scripts' folder) in order inside the guest VmName.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinEsxHelper.ps1')
Connect-TinEsx $action.EsxServer $action.User $action.Password

$output = foreach ($file in $action.ScriptFiles) {
    Invoke-TinEsxGuestScript $action.VmName $action.GuestUser $action.GuestPassword (Join-Path $dir $file)
}

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = [string[]]@($output)
$result
