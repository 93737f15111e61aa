# ClusterScaleOutFileServerInstallAction: adds the scale-out file server role $action.Name to the failover cluster
# $action.ClusterName.
param($action)
$ErrorActionPreference = 'Stop'

$role = Add-ClusterScaleOutFileServerRole -Cluster $action.ClusterName -Name $action.Name

$result = [EvveVex.SmartDeployment.Actions.Installation.ClusterScaleOutFileServerInstallResult]::new()
$result.RawResult = $role
$result
