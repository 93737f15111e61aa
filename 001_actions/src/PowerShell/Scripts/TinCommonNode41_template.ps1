# TIN, monitoring node (node 4) on Windows, step 1: the TIN nodes in the hosts file, and ping and Grafana (TCP 3000)
# allowed through the firewall.
$ErrorActionPreference = 'Stop'
$hostsFile = Join-Path $env:SystemRoot 'System32\drivers\etc\hosts'
$present = Get-Content $hostsFile
@'
#HOSTS#
'@ -split "`r?`n" | Where-Object { $_.Trim() } | ForEach-Object { "$_ # TIN" } | Where-Object { $present -notcontains $_ } | Add-Content -Path $hostsFile
New-NetFirewallRule -DisplayName 'TIN ping' -Direction Inbound -Protocol ICMPv4 -IcmpType 8 -Action Allow | Out-Null
New-NetFirewallRule -DisplayName 'TIN Grafana' -Direction Inbound -Protocol TCP -LocalPort 3000 -Action Allow | Out-Null
