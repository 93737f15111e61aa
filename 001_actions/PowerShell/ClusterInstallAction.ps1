# ClusterInstallAction: creates the failover cluster $action.Name from the nodes $action.NodeList, with the static
# addresses $action.AddressList and without the networks $action.IgnoreNetworkList (both optional).
param($action)
$ErrorActionPreference = 'Stop'

$arguments = @{ Name = $action.Name; Node = $action.NodeList }
if ($action.AddressList) { $arguments.StaticAddress = @($action.AddressList | ForEach-Object { $_.ToString() }) }
if ($action.IgnoreNetworkList) { $arguments.IgnoreNetwork = $action.IgnoreNetworkList }
$cluster = New-Cluster @arguments

$result = [EvveVex.SmartDeployment.Actions.Installation.ClusterInstallResult]::new()
$result.RawResult = $cluster
$result
