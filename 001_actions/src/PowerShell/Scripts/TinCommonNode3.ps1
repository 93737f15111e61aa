# TIN, application node (node 3): connects persistently, with multipath, to the iSCSI targets of every other TIN node
# (the hosts entries marked "# TIN" by TinCommonWriteHosts).
$ErrorActionPreference = 'Stop'
Start-Service -Name MSiSCSI
$self = [System.Net.Dns]::GetHostAddresses($env:COMPUTERNAME) | ForEach-Object { $_.ToString() }
$nodes = Get-Content (Join-Path $env:SystemRoot 'System32\drivers\etc\hosts') | Where-Object { $_ -like '*# TIN' } |
    ForEach-Object { ($_ -split '\s+')[0] } | Where-Object { $self -notcontains $_ }
foreach ($node in $nodes) {
    New-IscsiTargetPortal -TargetPortalAddress $node -ErrorAction SilentlyContinue | Out-Null
}
Get-IscsiTarget | Where-Object { -not $_.IsConnected } | ForEach-Object {
    Connect-IscsiTarget -NodeAddress $_.NodeAddress -IsPersistent $true -IsMultipathEnabled $true | Out-Null
}
