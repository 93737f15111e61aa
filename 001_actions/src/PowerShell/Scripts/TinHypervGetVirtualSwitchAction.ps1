# TIN: lists the virtual switches of the Hyper-V host.
param($action)
$ErrorActionPreference = 'Stop'
$result = New-Object EvveVex.SmartDeployment.Actions.TIN.TinHypervVirtualSwitchResult
$result.Switches = [EvveVex.SmartDeployment.Actions.TIN.VMSwitch[]]@(Get-VMSwitch -ComputerName $action.ComputerName | ForEach-Object {
    $switch = New-Object EvveVex.SmartDeployment.Actions.TIN.VMSwitch
    $switch.Id = $_.Id.ToString()
    $switch.Name = $_.Name
    $switch
})
$result.State = 'Passed'
$result
