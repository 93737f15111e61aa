namespace EvveVex.SmartDeployment.Actions.Internal.Deduplication
{
    using System.Management;

    /// <summary>
    /// Describes a Microsoft deduplication volume management object.
    /// </summary>
    public class DedupVolume : DedupElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msft_dedupvolume";
        /// <summary>
        /// Volume ID property.
        /// </summary>
        private const string VolumeIdTag = "volumeid";
        /// <summary>
        /// Volume property.
        /// </summary>
        private const string VolumeTag = "volume";
        /// <summary>
        /// Capacity property.
        /// </summary>
        private const string CapacityTag = "capacity";
        /// <summary>
        /// Chunk redundancy threshold property.
        /// </summary>
        private const string ChunkRedundancyThresholdTag = "chunkredundancythreshold";
        /// <summary>
        /// Data access enabled property.
        /// </summary>
        private const string DataAccessEnabledTag = "dataaccessenabled";
        /// <summary>
        /// Enabled property.
        /// </summary>
        private const string EnabledTag = "enabled";
        /// <summary>
        /// Exclude file type property.
        /// </summary>
        private const string ExcludeFileTypeTag = "excludefiletype";
        /// <summary>
        /// Exclude file type default property.
        /// </summary>
        private const string ExcludeFileTypeDefaultTag = "excludefiletypedefault";
        /// <summary>
        /// Exclude folder property.
        /// </summary>
        private const string ExcludeFolderTag = "excludefolder";
        /// <summary>
        /// Free space property.
        /// </summary>
        private const string FreeSpaceTag = "freespace";
        /// <summary>
        /// Minimum file age days property.
        /// </summary>
        private const string MinimumFileAgeDaysTag = "minimumfileagedays";
        /// <summary>
        /// Minimum file size property.
        /// </summary>
        private const string MinimumFileSizeTag = "minimumfilesize";
        /// <summary>
        /// No compress property.
        /// </summary>
        private const string NoCompressTag = "nocompress";
        /// <summary>
        /// No compression file type property.
        /// </summary>
        private const string NoCompressionFileTypeTag = "nocompressionfiletype";
        /// <summary>
        /// Optimize in-use files property.
        /// </summary>
        private const string OptimizeInUseFilesTag = "optimizeinusefiles";
        /// <summary>
        /// Optimize partial files property.
        /// </summary>
        private const string OptimizePartialFilesTag = "optimizepartialfiles";
        /// <summary>
        /// Saved space property.
        /// </summary>
        private const string SavedSpaceTag = "savedspace";
        /// <summary>
        /// Savings rate property.
        /// </summary>
        private const string SavingsRateTag = "savingsrate";
        /// <summary>
        /// Usage type property.
        /// </summary>
        private const string UsageTypeTag = "usagetype";
        /// <summary>
        /// Used space property.
        /// </summary>
        private const string UsedSpaceTag = "usedspace";
        /// <summary>
        /// Verify property.
        /// </summary>
        private const string VerifyTag = "verify";


        /// <summary>
        /// Initializes a new instance of the <see cref="DedupVolume"/> class.
        /// </summary>
        public DedupVolume()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DedupVolume"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public DedupVolume(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the volume identifier.
        /// </summary>
        public virtual string VolumeId => GetProperty<string>(VolumeIdTag);

        /// <summary>
        /// Gets the volume.
        /// </summary>
        public virtual string Volume => GetProperty<string>(VolumeTag);

        /// <summary>
        /// Gets the capacity.
        /// </summary>
        public virtual ulong Capacity => GetProperty<ulong>(CapacityTag);

        /// <summary>
        /// Gets the chuck redundancy threshold.
        /// </summary>
        public virtual uint ChunkRedundancyThreshold => GetProperty<uint>(ChunkRedundancyThresholdTag);

        /// <summary>
        /// Gets a value indicating whether data access is enabled.
        /// </summary>
        public virtual bool DataAccessEnabled => GetProperty<bool>(DataAccessEnabledTag);

        /// <summary>
        /// Gets a value indicating whether the volume is enabled for deduplication.
        /// </summary>
        public virtual bool Enabled => GetProperty<bool>(EnabledTag);

        /// <summary>
        /// Gets the excluded file types.
        /// </summary>
        public virtual string[] ExcludeFileType
        {
            // The getter and setter share one tag, so both address the same WMI property. Renaming
            // the tag in one place without the other would split them.
            get => GetProperty<string[]>(ExcludeFileTypeTag);
            // Writes go through the virtual SetProperty, so any override in a subclass sees them.
            // The array is passed on as given, and nothing here tells a null array from an empty
            // one. Only this list is writable; ExcludeFileTypeDefault is read-only.
            set => SetProperty(ExcludeFileTypeTag, value);
        }

        /// <summary>
        /// Gets the excluded file types.
        /// </summary>
        public virtual string[] ExcludeFileTypeDefault => GetProperty<string[]>(ExcludeFileTypeDefaultTag);

        /// <summary>
        /// Gets the excluded folders.
        /// </summary>
        public virtual string[] ExcludeFolder
        {
            // Same shape as ExcludeFileType: one tag serves both the read and the write.
            get => GetProperty<string[]>(ExcludeFolderTag);
            // The folder list is passed on untouched, with no trimming, de-duplication or path
            // checks in this class.
            set => SetProperty(ExcludeFolderTag, value);
        }

        /// <summary>
        /// Gets the free space.
        /// </summary>
        public virtual ulong FreeSpace => GetProperty<ulong>(FreeSpaceTag);

        /// <summary>
        /// Gets the minimum age in days.
        /// </summary>
        public virtual uint MinimumFileAgeDays
        {
            // Read as uint. The setter below boxes a uint, so the type written matches the type
            // read back.
            get => GetProperty<uint>(MinimumFileAgeDaysTag);
            // The value is boxed as uint. ExcludeFileType, ExcludeFolder and this property are the
            // only volume settings this class can change; every other accessor is read-only.
            set => SetProperty(MinimumFileAgeDaysTag, value);
        }

        /// <summary>
        /// Gets the minimum file size.
        /// </summary>
        public virtual uint MinimumFileSize => GetProperty<uint>(MinimumFileSizeTag);

        /// <summary>
        /// Gets a value indicating whether the volume is set no compress.
        /// </summary>
        public virtual bool NoCompress => GetProperty<bool>(NoCompressTag);

        /// <summary>
        /// Gets file types not compressed.
        /// </summary>
        public virtual string[] NoCompressionFileType => GetProperty<string[]>(NoCompressionFileTypeTag);

        /// <summary>
        /// Gets a value indicating whether in-use files are optimized.
        /// </summary>
        public virtual bool OptimizeInUseFiles => GetProperty<bool>(OptimizeInUseFilesTag);

        /// <summary>
        /// Gets a value indicating whether partial files are optimized.
        /// </summary>
        public virtual bool OptimizePartialFiles => GetProperty<bool>(OptimizePartialFilesTag);

        /// <summary>
        /// Gets the saved space.
        /// </summary>
        public virtual ulong SavedSpace => GetProperty<ulong>(SavedSpaceTag);

        /// <summary>
        /// Gets the savings rate.
        /// </summary>
        public virtual uint SavingsRate => GetProperty<uint>(SavingsRateTag);

        /// <summary>
        /// Gets the usage type.
        /// </summary>
        public virtual uint UsageType => GetProperty<uint>(UsageTypeTag);

        /// <summary>
        /// Gets the used space.
        /// </summary>
        public virtual ulong UsedSpace => GetProperty<ulong>(UsedSpaceTag);

        /// <summary>
        /// Gets a value indicating whether duplicated chunks are verified.
        /// </summary>
        public virtual bool Verify => GetProperty<bool>(VerifyTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;
    }
}
