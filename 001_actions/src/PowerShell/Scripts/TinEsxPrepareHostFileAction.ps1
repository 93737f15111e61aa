# TIN: writes the file 'hosts' (one "address name" line per running VM of the ESX host) beside the scripts, from which
# the Prepare*LinuxProvision actions fill in the templates. RawResult: true when at least one VM was found.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinEsxHelper.ps1')
Connect-TinEsx $action.EsxServer $action.User $action.Password

$hosts = @(Get-TinEsxHosts)
Set-Content -Path (Join-Path $dir 'hosts') -Value $hosts

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = $hosts.Count -gt 0
$result
