# TIN: fills in the templates of the scripts that provision the nodes (*_template.ps1 and *_template.sh beside this
# script) from the file 'hosts' that the host's Tin*PrepareHostFileAction wrote and from the Grafana credentials:
# #HOSTS# = the lines of 'hosts', #NODES# = their addresses, #GRAFANA_PASSWORD# = the Grafana admin password.
# Each template X_template.ext is written as X.ext (Linux scripts with LF line ends). RawResult: the files written.
param($action)
$ErrorActionPreference = 'Stop'
$dir = Join-Path (Split-Path $action.GetType().Assembly.Location) 'PowerShell'
$hostsFile = Join-Path $dir 'hosts'
if (-not (Test-Path $hostsFile)) { throw "$hostsFile not found: run $($action.GetType().Name -replace 'LinuxProvision', 'HostFile') first." }
$hosts = @(Get-Content $hostsFile | Where-Object { $_.Trim() })
$nodes = ($hosts | ForEach-Object { ($_ -split '\s+')[0] }) -join ' '
$grafanaPassword = & (Join-Path $dir 'write_grafana_creds.ps1') -Folder $dir

$written = foreach ($template in Get-ChildItem -Path $dir -File | Where-Object { $_.BaseName -like '*_template' }) {
    $text = (Get-Content -Raw $template.FullName).Replace('#HOSTS#', ($hosts -join "`n")).Replace('#NODES#', $nodes).Replace('#GRAFANA_PASSWORD#', $grafanaPassword)
    if ($template.Extension -eq '.sh') { $text = $text.Replace("`r`n", "`n") }
    $target = Join-Path $dir ($template.BaseName.Substring(0, $template.BaseName.Length - '_template'.Length) + $template.Extension)
    [IO.File]::WriteAllText($target, $text)
    $target
}

$result = New-Object EvveVex.SmartDeployment.Common.Entity.RemotePowerShellActionResult
$result.RawResult = [string[]]@($written)
$result
