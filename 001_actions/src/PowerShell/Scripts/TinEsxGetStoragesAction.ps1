# TIN: lists the datastores of the ESX host with their free space and capacity.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
. (Join-Path $dir 'TinEsxHelper.ps1')
Connect-TinEsx $action.EsxServer $action.User $action.Password

$result = New-Object EvveVex.SmartDeployment.Actions.TIN.TinEsxGetStoragesResult
$result.Storages = [EvveVex.SmartDeployment.Actions.TIN.EsxStorage[]]@(Get-Datastore | ForEach-Object {
    $storage = New-Object EvveVex.SmartDeployment.Actions.TIN.EsxStorage
    $storage.Id = $_.Id
    $storage.Name = $_.Name
    $storage.FreeSpaceGB = $_.FreeSpaceGB
    $storage.CapacityGB = $_.CapacityGB
    $storage
})
$result.State = 'Passed'
$result
