# TIN: functions shared by the Hyper-V scripts (they run on the Hyper-V host). Dot-source it from the scripts' folder.

# The guest account as a credential.
function Get-TinGuestCredential([string]$User, [string]$Password) {
    New-Object System.Management.Automation.PSCredential($User, (ConvertTo-SecureString $Password -AsPlainText -Force))
}

# The first IPv4 address a VM reports.
function Get-TinVmAddress([string]$VmName, [string]$ComputerName = 'localhost') {
    (Get-VM -Name $VmName -ComputerName $ComputerName).NetworkAdapters.IPAddresses |
        Where-Object { $_ -match '^\d+\.\d+\.\d+\.\d+$' } | Select-Object -First 1
}

# Runs a script file inside a guest: .ps1 through PowerShell Direct, .sh through ssh (the guest must accept this host's key).
function Invoke-TinHypervGuestScript([string]$VmName, [pscredential]$Credential, [string]$File) {
    if ([IO.Path]::GetExtension($File) -eq '.sh') {
        $address = Get-TinVmAddress $VmName
        Get-Content -Raw $File | ssh -o StrictHostKeyChecking=no "$($Credential.UserName)@$address" 'bash -s'
        if ($LASTEXITCODE -ne 0) { throw "$File failed on $VmName (exit code $LASTEXITCODE)." }
    }
    else {
        Invoke-Command -VMName $VmName -Credential $Credential -FilePath $File -ErrorAction Stop
    }
}

# "address name" of every running VM that reports an IPv4 address.
function Get-TinHypervHosts([string]$ComputerName = 'localhost') {
    Get-VM -ComputerName $ComputerName | Where-Object { $_.State -eq 'Running' } | ForEach-Object {
        $ip = Get-TinVmAddress $_.Name $ComputerName
        if ($ip) { "$ip $($_.Name)" }
    }
}
