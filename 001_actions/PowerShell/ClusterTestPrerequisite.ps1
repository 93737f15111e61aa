# ClusterTestPrerequisite: validates the failover cluster $action.ClusterName or, when there is none yet, the servers
# $action.NodeList; the result holds the validation report (the .htm file; its .xml data lies beside it).
param($action)
$ErrorActionPreference = 'Stop'

if ($action.ClusterName) { $report = Test-Cluster -Cluster $action.ClusterName }
else { $report = Test-Cluster -Node $action.NodeList }

$result = [EvveVex.SmartDeployment.Actions.Validation.ClusterTestResult]::new()
$result.RawResult = [System.IO.FileInfo]$report
$result
