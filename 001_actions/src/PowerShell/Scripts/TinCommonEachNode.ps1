# TIN: prepares each Windows node: ping allowed, PowerShell remoting on, the iSCSI initiator service started.
$ErrorActionPreference = 'Stop'
if (-not (Get-NetFirewallRule -DisplayName 'TIN ping' -ErrorAction SilentlyContinue)) {
    New-NetFirewallRule -DisplayName 'TIN ping' -Direction Inbound -Protocol ICMPv4 -IcmpType 8 -Action Allow | Out-Null
}
Enable-PSRemoting -Force -SkipNetworkProfileCheck | Out-Null
Set-Service -Name MSiSCSI -StartupType Automatic
Start-Service -Name MSiSCSI
