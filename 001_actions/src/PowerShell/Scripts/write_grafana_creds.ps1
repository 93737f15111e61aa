# TIN: keeps the Grafana admin credentials of the monitoring node in grafana_creds.txt in Folder ("user=admin" and
# "password=..."), making a random password the first time, and returns the password.
param([Parameter(Mandatory = $true)][string]$Folder)
$ErrorActionPreference = 'Stop'
$file = Join-Path $Folder 'grafana_creds.txt'
if (-not (Test-Path $file)) {
    $chars = [char[]]'abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789'
    $password = -join (1..16 | ForEach-Object { $chars[[System.Security.Cryptography.RandomNumberGenerator]::GetInt32($chars.Length)] })
    Set-Content -Path $file -Value @('user=admin', "password=$password")
}
((Get-Content $file) | Where-Object { $_ -like 'password=*' } | Select-Object -First 1).Substring('password='.Length)
