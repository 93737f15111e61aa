# TIN: reads the version of the ESX host.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinEsxHelper.ps1')
Connect-TinEsx $action.EsxServer $action.User $action.Password

$result = New-Object EvveVex.SmartDeployment.Actions.TIN.TinEsxGetVmHostResult
$result.VmHostVersion = (Get-VMHost | Select-Object -First 1).Version
$result.RawResult = $result.VmHostVersion
$result.State = 'Passed'
$result
