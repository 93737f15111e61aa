# TIN: loads VMware PowerCLI for this session, accepting the ESX host's self-signed certificate, without the CEIP prompt.
Import-Module VMware.VimAutomation.Core -ErrorAction Stop
Set-PowerCLIConfiguration -Scope Session -InvalidCertificateAction Ignore -ParticipateInCEIP $false -Confirm:$false | Out-Null
