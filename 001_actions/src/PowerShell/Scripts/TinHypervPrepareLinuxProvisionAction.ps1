# TIN on Hyper-V: fills in the templates of the scripts that provision the nodes as on ESX
# (TinEsxPrepareLinuxProvisionAction.ps1).
param($action)
& (Join-Path (Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell') 'TinEsxPrepareLinuxProvisionAction.ps1') $action
