# TIN: tells whether Hyper-V is installed completely: its PowerShell module is there and its management service runs.
param($action)
$ErrorActionPreference = 'Stop'
$module = Get-Module -ListAvailable -Name Hyper-V
$service = if ($module) { Get-Service -Name vmms -ErrorAction SilentlyContinue }

$result = New-Object EvveVex.SmartDeployment.Actions.TIN.HyperVPrerequisiteResult
$result.RawResult = [bool]($module -and $service -and $service.Status -eq 'Running')
$result
