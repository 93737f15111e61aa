# TIN: runs the script files (.ps1 or .sh, relative to the scripts' folder) in order inside the guest VmName.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinHypervHelper.ps1')

$credential = Get-TinGuestCredential $action.GuestUser $action.GuestPassword
$output = foreach ($file in $action.ScriptFiles) {
    Invoke-TinHypervGuestScript $action.VmName $credential (Join-Path $dir $file)
}

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = [string[]]@($output | ForEach-Object { "$_" })
$result
