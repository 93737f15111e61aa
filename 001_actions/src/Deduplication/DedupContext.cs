/*
 * Reads and changes data deduplication settings on a local or remote Windows host through WMI,
 * returning the public DedupVolume and DedupJobSchedule types. Every entry point first turns the
 * host name into a canonical name. It then either lists instances through
 * InternalEntity.GetInstanceList or calls a static WMI method on the class named by an internal
 * metadata object. Results are copied field by field from the internal WMI wrappers into the
 * public types, with numeric WMI codes cast to the public enums. The writable property setters of
 * DedupVolume and DedupJobSchedule call back into CustomizeVolume and CustomizeJobSchedule, so
 * each change goes through a fresh lookup by volume id or schedule name.
 */
using EvveVex.SmartDeployment.Actions.Internal;
using EvveVex.SmartDeployment.Actions.Internal.Deduplication;
using EvveVex.SmartDeployment.Actions.Properties;
using System;
using System.Linq;
using System.Management;
using System.Net;

namespace EvveVex.SmartDeployment.Actions.Deduplication
{
    public class DedupContext
    {
        public static DedupHost Get()
        {
            return Get(null);
        }

        public static DedupHost Get(string hostName)
        {
            return Get(hostName, null);
        }

        /// <summary>
        /// A blank host name means the local machine. Any other name is resolved through DNS, so a
        /// short name like "srv01" becomes the host name DNS returns for it, and an unresolvable
        /// name throws from Dns.GetHostEntry.
        /// </summary>
        public static DedupHost Get(string hostName, NetworkCredential credential)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName()
                : Dns.GetHostEntry(hostName).HostName;

            // A credential with an empty or whitespace user name is dropped, so the queries run as
            // if none were given and no returned object carries it.
            if (credential != null && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            var dedupVolumes = InternalEntity.GetInstanceList<Internal.Deduplication.DedupVolume>(hostName, credential);
            var dedupJobSchedules = InternalEntity.GetInstanceList<Internal.Deduplication.DedupJobSchedule>(hostName, credential);

            // Select is deferred, so these public objects are built each time the sequence is
            // enumerated, not here. Each one keeps the credential so its setters reach the host
            // the same way.
            var volumes = dedupVolumes
                .Select(v => new Deduplication.DedupVolume(hostName, v.VolumeId, v.Volume, v.Capacity, 
                    v.ChunkRedundancyThreshold, v.DataAccessEnabled, v.Enabled, v.ExcludeFileType,
                    v.ExcludeFileTypeDefault, v.ExcludeFolder, v.FreeSpace, v.MinimumFileAgeDays,
                    v.MinimumFileSize, v.NoCompress, v.NoCompressionFileType, v.OptimizeInUseFiles,
                    v.OptimizePartialFiles, v.SavedSpace, v.SavingsRate, (DedupVolumeUsageType)v.UsageType,
                    v.UsedSpace, v.Verify) { Credential = credential });

            // Days stays null when WMI reports none; otherwise each numeric day is cast to
            // DedupJobDays.
            var jobSchedules = dedupJobSchedules
                .Select(j => new DedupJobSchedule(hostName, j.Name, (JobType)j.Type,
                    j.StopWhenSystemBusy, j.StartDateTime, j.ScheduledTask, j.ReadOnly,
                    (DedupJobPriority)j.Priority, j.Memory, (DedupJobInputOutputThrottleLevel)j.InputOutputThrottleLevel,
                    j.Full, j.Enabled, j.DurationHours, (j.Days == null) ? null : j.Days.Select(d => (DedupJobDays)d).ToArray()) { Credential = credential });

            return new DedupHost(hostName, jobSchedules, volumes);
        }

        public static DedupVolume EnableVolume(string volumeId)
        {
            return EnableVolume(null, volumeId);
        }

        /// <summary>
        /// Calls the static WMI Enable method for one volume and returns the volume as the method's
        /// output describes it. No credential is used here, and the returned object's Credential
        /// stays null, so its setters also run with none.
        /// </summary>
        public static DedupVolume EnableVolume(string hostName, string volumeId, 
            bool dataAccess = false, DedupVolumeUsageType usageType = DedupVolumeUsageType.Default)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName()
                : Dns.GetHostEntry(hostName).HostName;

            // Constructed only to supply the WMI namespace and class name for the path.
            var metadata = new EvveVex.SmartDeployment.Actions.Internal.Deduplication.DedupVolume();

            // With hostName "srv01" the path is \\srv01\ followed by the namespace, a colon and
            // the class, which addresses the class itself rather than an instance.
            using (var managementClass = new ManagementClass(string.Format(@"\\{0}\{1}:{2}", 
                hostName, metadata.Namespace, metadata.Class)))
            {
                var parameters = managementClass.GetMethodParameters("Enable");
                // The method takes an array of volumes; only the single given id is sent.
                parameters["Volume"] = new string[] { volumeId };
                parameters["DataAccess"] = dataAccess;
                parameters["UsageType"] = (uint)usageType;

                var output = managementClass.InvokeMethod("Enable", parameters, null);

                if (output == null)
                {
                    throw new NullReferenceException();
                }

                uint returnValue = (uint)output["returnvalue"];

                // Any non-zero return code becomes a ReturnValueException whose message carries
                // the method name and the code, so a code of 2 yields a message naming
                // "msft_dedupvolume.Enable" and 2.
                if (returnValue != 0)
                {
                    throw new ReturnValueException(string.Format(Resources.ReturnValueException,
                        "msft_dedupvolume.Enable", returnValue));
                }

                // The output holds an array of volume objects; only the first is used, matching
                // the single id sent.
                var v = new Internal.Deduplication.DedupVolume(((ManagementBaseObject[])output["DedupVolume"])[0]);

                return new DedupVolume(hostName, v.VolumeId, v.Volume, v.Capacity, v.ChunkRedundancyThreshold, 
                    v.DataAccessEnabled, v.Enabled, v.ExcludeFileType, v.ExcludeFileTypeDefault, v.ExcludeFolder, v.FreeSpace, 
                    v.MinimumFileAgeDays, v.MinimumFileSize, v.NoCompress, v.NoCompressionFileType, v.OptimizeInUseFiles, 
                    v.OptimizePartialFiles, v.SavedSpace, v.SavingsRate, (DedupVolumeUsageType)v.UsageType, v.UsedSpace, v.Verify);
            }
        }

        public static DedupVolume CustomizeVolume(string volumeId, string property, object value)
        {
            return CustomizeVolume(null, volumeId, property, value);
        }

        /// <summary>
        /// Finds the volume whose id matches ignoring case, changes one property through the
        /// internal wrapper, and returns a public copy of that wrapper. First throws
        /// InvalidOperationException when no volume on the host has the id. The returned object's
        /// Credential is not set.
        /// </summary>
        public static DedupVolume CustomizeVolume(string hostName, string volumeId, string property, object value, NetworkCredential credential = null)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName()
                : Dns.GetHostEntry(hostName).HostName;

            var dedupVolume = InternalEntity.GetInstanceList<Internal.Deduplication.DedupVolume>(hostName, credential)
                .First(vd => vd.VolumeId.Equals(volumeId, StringComparison.OrdinalIgnoreCase));
            dedupVolume.SetProperty(property, value);
            var v = dedupVolume;

            return new DedupVolume(hostName, v.VolumeId, v.Volume, v.Capacity, v.ChunkRedundancyThreshold, 
                v.DataAccessEnabled, v.Enabled, v.ExcludeFileType, v.ExcludeFileTypeDefault, v.ExcludeFolder, v.FreeSpace, 
                v.MinimumFileAgeDays, v.MinimumFileSize, v.NoCompress, v.NoCompressionFileType, v.OptimizeInUseFiles, 
                v.OptimizePartialFiles, v.SavedSpace, v.SavingsRate, (DedupVolumeUsageType)v.UsageType, v.UsedSpace, v.Verify);
        }

        public static DedupJobSchedule CreateJobSchedule(string name, JobType jobType, bool enabled = false)
        {
            return CreateJobSchedule(null, name, jobType, enabled);
        }

        /// <summary>
        /// With the default enabled of false the schedule is created disabled, because the WMI
        /// method takes the opposite flag, Disable.
        /// </summary>
        public static DedupJobSchedule CreateJobSchedule(string hostName, string name, JobType jobType, bool enabled = false)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName() 
                : Dns.GetHostEntry(hostName).HostName;

            var metadata = new EvveVex.SmartDeployment.Actions.Internal.Deduplication.DedupJobSchedule();

            using (var managementClass = new ManagementClass(string.Format(@"\\{0}\{1}:{2}",
                hostName, metadata.Namespace, metadata.Class)))
            {
                var parameters = managementClass.GetMethodParameters("Create");
                parameters["Name"] = name;
                parameters["Type"] = jobType;
                parameters["Disable"] = !enabled;

                var output = managementClass.InvokeMethod("Create", parameters, null);

                if (output == null)
                {
                    throw new NullReferenceException();
                }

                uint returnValue = (uint)output["returnvalue"];

                if (returnValue != 0)
                {
                    throw new ReturnValueException(string.Format(Resources.ReturnValueException,
                        "MSFT_DedupJobSchedule.Create", returnValue));
                }

                // Unlike Enable, Create returns a single schedule object, not an array.
                var j = new Internal.Deduplication.DedupJobSchedule((ManagementBaseObject)output["DedupJobSchedule"]);

                return new DedupJobSchedule(hostName, j.Name, (JobType)j.Type, j.StopWhenSystemBusy, 
                    j.StartDateTime, j.ScheduledTask, j.ReadOnly, (DedupJobPriority)j.Priority, j.Memory, 
                    (DedupJobInputOutputThrottleLevel)j.InputOutputThrottleLevel, j.Full, j.Enabled, j.DurationHours,
                    (j.Days == null) ? null : j.Days.Select(d => (DedupJobDays)d).ToArray());
            }
        }

        public static DedupJobSchedule CustomizeJobSchedule(string name, string property, object value)
        {
            return CustomizeJobSchedule(null, name, property, value);
        }

        /// <summary>
        /// Uses the same lookup-and-set steps as CustomizeVolume, matching schedules by name
        /// ignoring case. First throws when the name is not found, and the returned object's
        /// Credential is not set.
        /// </summary>
        public static DedupJobSchedule CustomizeJobSchedule(string hostName, string name, string property, object value, NetworkCredential credential = null)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName()
                : Dns.GetHostEntry(hostName).HostName;

            var dedupJobSchedule = InternalEntity.GetInstanceList<Internal.Deduplication.DedupJobSchedule>(hostName, credential)
                .First(js => js.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            dedupJobSchedule.SetProperty(property, value);
            var j = dedupJobSchedule;

            return new DedupJobSchedule(hostName, j.Name, (JobType)j.Type, j.StopWhenSystemBusy,
                j.StartDateTime, j.ScheduledTask, j.ReadOnly, (DedupJobPriority)j.Priority, j.Memory,
                (DedupJobInputOutputThrottleLevel)j.InputOutputThrottleLevel, j.Full, j.Enabled, j.DurationHours,
                (j.Days == null) ? null : j.Days.Select(d => (DedupJobDays)d).ToArray());
        }
    }
}
