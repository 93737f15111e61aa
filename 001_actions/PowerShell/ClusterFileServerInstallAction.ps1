# ClusterFileServerInstallAction: adds the clustered file server role $action.Name to the failover cluster
# $action.ClusterName, with the static addresses $action.AddressList and without the networks $action.IgnoreNetworkList
# (both optional).
param($action)
$ErrorActionPreference = 'Stop'

$arguments = @{ Cluster = $action.ClusterName; Name = $action.Name }
if ($action.AddressList) { $arguments.StaticAddress = @($action.AddressList | ForEach-Object { $_.ToString() }) }
if ($action.IgnoreNetworkList) { $arguments.IgnoreNetwork = $action.IgnoreNetworkList }
$role = Add-ClusterFileServerRole @arguments

$result = [EvveVex.SmartDeployment.Actions.Installation.ClusterFileServerInstallResult]::new()
$result.RawResult = $role
$result
