# TIN on ESX: provisions the application node (Node3, TinCommonNode3.ps1, or TinCommonNode3sm.ps1 with -Small) and the
# monitoring node (Node4, the filled-in TinCommonNode41..44 scripts of TinEsxPrepareLinuxProvisionAction) in the guests.
param([string]$EsxServer, [string]$User, [string]$Password, [string]$Node3, [string]$Node4,
      [string]$GuestUser, [string]$GuestPassword, [switch]$Small)
$ErrorActionPreference = 'Stop'
. (Join-Path $PSScriptRoot 'TinEsxHelper.ps1')
Connect-TinEsx $EsxServer $User $Password
foreach ($file in 'TinCommonWriteHosts.ps1', 'TinCommonEachNode.ps1', $(if ($Small) { 'TinCommonNode3sm.ps1' } else { 'TinCommonNode3.ps1' })) {
    Invoke-TinEsxGuestScript $Node3 $GuestUser $GuestPassword (Join-Path $PSScriptRoot $file)
}
foreach ($file in 'TinCommonNode41.sh', 'TinCommonNode42.sh', 'TinCommonNode43_docker.sh', 'TinCommonNode44_grafana.sh') {
    Invoke-TinEsxGuestScript $Node4 $GuestUser $GuestPassword (Join-Path $PSScriptRoot $file)
}
