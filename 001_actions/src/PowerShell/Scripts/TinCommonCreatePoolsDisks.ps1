# TIN: on a Windows node, pools the disks that can be pooled (the disks the Tin*AddDisk actions added) into the
# storage pool "TIN" and creates on it one simple virtual disk over the whole pool, initialized and formatted NTFS.
$ErrorActionPreference = 'Stop'
if (-not (Get-StoragePool -FriendlyName 'TIN' -ErrorAction SilentlyContinue)) {
    $disks = @(Get-PhysicalDisk -CanPool $true)
    if ($disks.Count -eq 0) { throw 'No disk can be pooled.' }
    $subsystem = Get-StorageSubSystem | Select-Object -First 1
    New-StoragePool -FriendlyName 'TIN' -StorageSubSystemUniqueId $subsystem.UniqueId -PhysicalDisks $disks | Out-Null
}
if (-not (Get-VirtualDisk -FriendlyName 'TIN' -ErrorAction SilentlyContinue)) {
    New-VirtualDisk -StoragePoolFriendlyName 'TIN' -FriendlyName 'TIN' -ResiliencySettingName Simple -UseMaximumSize |
        Get-Disk | Initialize-Disk -PartitionStyle GPT -PassThru |
        New-Partition -AssignDriveLetter -UseMaximumSize | Format-Volume -FileSystem NTFS -NewFileSystemLabel 'TIN' -Confirm:$false | Out-Null
}
