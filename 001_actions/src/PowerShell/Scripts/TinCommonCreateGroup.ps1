# TIN: creates on a Windows node the local group "TIN Administrators" and makes the given account (default: the one
# running the script) a member of it and of the local Administrators.
param([string]$Member = "$env:USERDOMAIN\$env:USERNAME")
$ErrorActionPreference = 'Stop'
if (-not (Get-LocalGroup -Name 'TIN Administrators' -ErrorAction SilentlyContinue)) {
    New-LocalGroup -Name 'TIN Administrators' -Description 'Administrators of the TIN nodes' | Out-Null
}
foreach ($group in 'TIN Administrators', 'Administrators') {
    if (-not (Get-LocalGroupMember -Group $group -Member $Member -ErrorAction SilentlyContinue)) {
        Add-LocalGroupMember -Group $group -Member $Member
    }
}
