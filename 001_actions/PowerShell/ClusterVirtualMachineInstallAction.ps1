# ClusterVirtualMachineInstallAction: makes the virtual machine $action.VirtualMachineId highly available in the
# failover cluster $action.ClusterName, as the role $action.VirtualMachineName.
param($action)
$ErrorActionPreference = 'Stop'

$role = Add-ClusterVirtualMachineRole -Cluster $action.ClusterName -VMId $action.VirtualMachineId -Name $action.VirtualMachineName

$result = [EvveVex.SmartDeployment.Actions.Installation.ClusterVirtualMachineInstallResult]::new()
$result.RawResult = $role
$result
