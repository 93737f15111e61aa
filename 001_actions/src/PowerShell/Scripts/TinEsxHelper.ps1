# TIN: functions shared by the ESX scripts. Dot-source it from the scripts' folder.

# Connects to the ESX host (or vCenter) with PowerCLI.
function Connect-TinEsx([string]$Server, [string]$User, [string]$Password) {
    . (Join-Path $PSScriptRoot 'TinEsxInitializePowerCliEnvironment.ps1')
    Connect-VIServer -Server $Server -User $User -Password $Password -ErrorAction Stop | Out-Null
}

# Runs a script file (.ps1 or .sh) inside a guest through VMware Tools.
function Invoke-TinEsxGuestScript([string]$VmName, [string]$GuestUser, [string]$GuestPassword, [string]$File) {
    $type = if ([IO.Path]::GetExtension($File) -eq '.sh') { 'Bash' } else { 'PowerShell' }
    $out = Invoke-VMScript -VM (Get-VM -Name $VmName) -ScriptText (Get-Content -Raw $File) -ScriptType $type `
        -GuestUser $GuestUser -GuestPassword $GuestPassword -ErrorAction Stop
    if ($out.ExitCode -ne 0) { throw "$File failed on $VmName (exit code $($out.ExitCode)): $($out.ScriptOutput)" }
    $out.ScriptOutput
}

# "address name" of every running VM that reports an IPv4 address.
function Get-TinEsxHosts {
    Get-VM | Where-Object { $_.PowerState -eq 'PoweredOn' } | ForEach-Object {
        $ip = $_.Guest.IPAddress | Where-Object { $_ -match '^\d+\.\d+\.\d+\.\d+$' } | Select-Object -First 1
        if ($ip) { "$ip $($_.Name)" }
    }
}
