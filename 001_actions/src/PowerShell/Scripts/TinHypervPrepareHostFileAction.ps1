# TIN: writes the file 'hosts' (one "address name" line per running VM of the Hyper-V host) beside the scripts, from
# which the Prepare*LinuxProvision actions fill in the templates. RawResult: true when at least one VM was found.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinHypervHelper.ps1')

$hosts = @(Get-TinHypervHosts $action.ComputerName)
Set-Content -Path (Join-Path $dir 'hosts') -Value $hosts

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = $hosts.Count -gt 0
$result
