/*
 * Result type for a disk install, adding to the base executive result the disk's id, its SCSI
 * device id string, its name and an array of possible owners.
 */
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class DiskInstallResult : ExecutiveActionResult
    {
        public string DiskId { get; set; }
        public string ScsiDeviceIdString { get; set; }
        public string DiskName { get; set; }
        public string[] PossibleOwners { get; set; }
    }
}
