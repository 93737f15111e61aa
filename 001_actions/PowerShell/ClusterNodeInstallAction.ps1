# ClusterNodeInstallAction: adds the server $action.Name to the failover cluster $action.ClusterName.
param($action)
$ErrorActionPreference = 'Stop'

$node = Add-ClusterNode -Cluster $action.ClusterName -Name $action.Name

$result = [EvveVex.SmartDeployment.Actions.Installation.ClusterNodeInstallResult]::new()
$result.RawResult = $node
$result
