# TIN, application node (node 3) of the small TIN (one storage node): connects persistently, on one path, to the
# iSCSI targets of the first other TIN node in the hosts file (entries marked "# TIN").
$ErrorActionPreference = 'Stop'
Start-Service -Name MSiSCSI
$self = [System.Net.Dns]::GetHostAddresses($env:COMPUTERNAME) | ForEach-Object { $_.ToString() }
$node = Get-Content (Join-Path $env:SystemRoot 'System32\drivers\etc\hosts') | Where-Object { $_ -like '*# TIN' } |
    ForEach-Object { ($_ -split '\s+')[0] } | Where-Object { $self -notcontains $_ } | Select-Object -First 1
if (-not $node) { throw 'No TIN node in the hosts file.' }
New-IscsiTargetPortal -TargetPortalAddress $node -ErrorAction SilentlyContinue | Out-Null
Get-IscsiTarget | Where-Object { -not $_.IsConnected } | ForEach-Object {
    Connect-IscsiTarget -NodeAddress $_.NodeAddress -IsPersistent $true | Out-Null
}
