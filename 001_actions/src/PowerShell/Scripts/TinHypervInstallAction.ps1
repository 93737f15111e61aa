# TIN: installs the Hyper-V role and its management tools. RawResult: what the installation reports, with RestartNeeded.
param($action)
$ErrorActionPreference = 'Stop'
$installed = Install-WindowsFeature -Name Hyper-V -IncludeManagementTools -ComputerName $action.ComputerName

$result = New-Object EvveVex.SmartDeployment.Actions.TIN.HypervInstallActionResult
$result.RawResult = [object[]]@($installed | ForEach-Object { [pscustomobject]@{ RestartNeeded = ($_.RestartNeeded -eq 'Yes'); Success = $_.Success } })
$result
