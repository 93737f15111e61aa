/*
 * Holds a snapshot of one deduplication volume on a host, as DedupContext builds it from WMI data.
 * ExcludeFileType, ExcludeFolder and MinimumFileAgeDays are writable. Each of these setters pushes
 * the value to the host through DedupContext.CustomizeVolume and keeps what the returned copy
 * reports. Space figures, savings and the other settings are fixed when the object is created and
 * are never refreshed, so seeing current values takes a new DedupContext.Get call.
 */
namespace EvveVex.SmartDeployment.Actions.Deduplication
{
    public class DedupVolume : DedupElement
    {
        /// <summary>
        /// Backing fields for the three writable properties; only the constructor and the setters
        /// assign them.
        /// </summary>
        private string[] _excludeFileType;
        private string[] _excludeFolder;
        private uint _minimumFileAgeDays;

        public DedupVolume(string hostName, string name, string volume, ulong capacity,
            uint chunkRedundancyThreshold, bool dataAccessEnabled, bool enabled,
            string[] excludeFileType, string[] excludeFileTypeDefault, string[] excludeFolder,
            ulong freeSpace, uint minimumFileAgeDays, uint minimumFileSize, bool noCompress,
            string[] noCompressionFileType, bool optimizeInUseFiles, bool optimizePartialFiles,
            ulong savedSpace, uint savingsRate, DedupVolumeUsageType usageType, ulong usedSpace,
            bool verify) : base(hostName, name)
        {
            Verify = verify;
            UsedSpace = usedSpace;
            UsageType = usageType;
            SavingsRate = savingsRate;
            SavedSpace = savedSpace;
            OptimizePartialFiles = optimizePartialFiles;
            OptimizeInUseFiles = optimizeInUseFiles;
            NoCompressionFileType = noCompressionFileType;
            NoCompress = noCompress;
            MinimumFileSize = minimumFileSize;
            _minimumFileAgeDays = minimumFileAgeDays;
            FreeSpace = freeSpace;
            _excludeFolder = excludeFolder;
            ExcludeFileTypeDefault = excludeFileTypeDefault;
            _excludeFileType = excludeFileType;
            Enabled = enabled;
            DataAccessEnabled = dataAccessEnabled;
            ChunkRedundancyThreshold = chunkRedundancyThreshold;
            Capacity = capacity;
            Volume = volume;
        }

        /// <summary>
        /// VolumeId is the base Name. DedupContext passes the WMI VolumeId as that name, and the
        /// setters look the volume up by it, ignoring case.
        /// </summary>
        public virtual string VolumeId
        {
            get
            {
                return Name;
            }
        }

        public virtual string Volume { get; private set; }

        public virtual ulong Capacity { get; private set; }

        public virtual uint ChunkRedundancyThreshold { get; private set; }

        public virtual bool DataAccessEnabled { get; private set; }

        /// <summary>
        /// Enabled has no public setter; enabling goes through DedupContext.EnableVolume.
        /// </summary>
        public virtual bool Enabled { get; private set; }

        public virtual string[] ExcludeFileType
        {
            get
            {
                return _excludeFileType;
            }
            set
            {
                // Setting this contacts the host. An id that no longer matches any volume throws
                // from the lookup and leaves the field unchanged. Objects returned by EnableVolume
                // or CustomizeVolume carry a null Credential here.
                var dedupVolume = DedupContext.CustomizeVolume(HostName, VolumeId, nameof(ExcludeFileType), value, Credential);

                // Keeps the array from the returned copy, not the assigned one.
                _excludeFileType = dedupVolume.ExcludeFileType;
            }
        }

        /// <summary>
        /// Read-only here, unlike ExcludeFileType, so the host's default exclusions cannot be
        /// changed through this object.
        /// </summary>
        public virtual string[] ExcludeFileTypeDefault { get; private set; }

        public virtual string[] ExcludeFolder
        {
            get
            {
                return _excludeFolder;
            }
            set
            {
                var dedupVolume = DedupContext.CustomizeVolume(HostName, VolumeId, nameof(ExcludeFolder), value, Credential);

                _excludeFolder = dedupVolume.ExcludeFolder;
            }
        }

        public virtual ulong FreeSpace { get; private set; }

        public virtual uint MinimumFileAgeDays
        {
            get
            {
                return _minimumFileAgeDays;
            }
            set
            {
                var dedupVolume = DedupContext.CustomizeVolume(HostName, VolumeId, nameof(MinimumFileAgeDays), value, Credential);

                _minimumFileAgeDays = dedupVolume.MinimumFileAgeDays;
            }
        }

        public virtual uint MinimumFileSize { get; private set; }

        public virtual bool NoCompress { get; private set; }

        public virtual string[] NoCompressionFileType { get; private set; }

        public virtual bool OptimizeInUseFiles { get; private set; }

        public virtual bool OptimizePartialFiles { get; private set; }

        public virtual ulong SavedSpace { get; private set; }

        public virtual uint SavingsRate { get; private set; }

        public virtual DedupVolumeUsageType UsageType { get; private set; }

        public virtual ulong UsedSpace { get; private set; }

        public virtual bool Verify { get; private set; }
    }
}
