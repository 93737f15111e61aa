# TIN on Hyper-V: provisions the application node (Node3, TinCommonNode3.ps1, or TinCommonNode3sm.ps1 with -Small) and
# the monitoring node (Node4, the filled-in TinCommonNode41..44 scripts of TinHypervPrepareLinuxProvisionAction).
param([string]$Node3, [string]$Node4, [string]$GuestUser, [string]$GuestPassword, [switch]$Small)
$ErrorActionPreference = 'Stop'
. (Join-Path $PSScriptRoot 'TinHypervHelper.ps1')
$credential = Get-TinGuestCredential $GuestUser $GuestPassword
foreach ($file in 'TinCommonWriteHosts.ps1', 'TinCommonEachNode.ps1', $(if ($Small) { 'TinCommonNode3sm.ps1' } else { 'TinCommonNode3.ps1' })) {
    Invoke-TinHypervGuestScript $Node3 $credential (Join-Path $PSScriptRoot $file)
}
foreach ($file in 'TinCommonNode41.sh', 'TinCommonNode42.sh', 'TinCommonNode43_docker.sh', 'TinCommonNode44_grafana.sh') {
    Invoke-TinHypervGuestScript $Node4 $credential (Join-Path $PSScriptRoot $file)
}
