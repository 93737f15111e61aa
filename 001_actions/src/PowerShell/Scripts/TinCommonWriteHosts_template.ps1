# TIN: adds the TIN nodes to the hosts file of a Windows node (lines not there yet), each marked "# TIN".
$ErrorActionPreference = 'Stop'
$hostsFile = Join-Path $env:SystemRoot 'System32\drivers\etc\hosts'
$present = Get-Content $hostsFile
$entries = @'
#HOSTS#
'@ -split "`r?`n" | Where-Object { $_.Trim() } | ForEach-Object { "$_ # TIN" }
$entries | Where-Object { $present -notcontains $_ } | Add-Content -Path $hostsFile
