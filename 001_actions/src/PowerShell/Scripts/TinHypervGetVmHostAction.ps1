# TIN: counts the Hyper-V hosts answering at ComputerName (none where the Hyper-V module is missing).
param($action)
$ErrorActionPreference = 'Stop'
$result = New-Object EvveVex.SmartDeployment.Actions.TIN.TinHypervGetVmHostResult
if (Get-Command Get-VMHost -ErrorAction SilentlyContinue) {
    $result.Count = @(Get-VMHost -ComputerName $action.ComputerName).Count
}
$result.RawResult = $result.Count
$result
