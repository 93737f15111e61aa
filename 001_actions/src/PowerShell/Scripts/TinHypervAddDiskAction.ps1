# TIN: adds a new dynamic virtual hard disk of Size bytes to the VM VmName.
param($action)
$ErrorActionPreference = 'Stop'
$vm = Get-VM -Name $action.VmName -ComputerName $action.ComputerName
$path = Join-Path $vm.Path ("{0}-{1}.vhdx" -f $vm.Name, [guid]::NewGuid().ToString('N').Substring(0, 8))
New-VHD -Path $path -SizeBytes $action.Size -Dynamic -ComputerName $action.ComputerName | Out-Null
Add-VMHardDiskDrive -VM $vm -Path $path

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = $path
$result.State = 'Passed'
$result
