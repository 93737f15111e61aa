namespace EvveVex.SmartDeployment.Actions.Internal.Deduplication
{
    using System;
    using System.Management;

    /// <summary>
    /// Describes a Microsoft deduplication job schedule.
    /// </summary>
    public class DedupJobSchedule : DedupElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msft_dedupjobschedule";
        /// <summary>
        /// Name property.
        /// </summary>
        private const string NameTag = "name";
        /// <summary>
        /// Days property.
        /// </summary>
        private const string DaysTag = "days";
        /// <summary>
        /// Duration hours property.
        /// </summary>
        private const string DurationHoursTag = "durationhours";
        /// <summary>
        /// Enabled property.
        /// </summary>
        private const string EnabledTag = "enabled";
        /// <summary>
        /// Full property.
        /// </summary>
        private const string FullTag = "full";
        /// <summary>
        /// Input and output throttle level property.
        /// </summary>
        private const string InputOutputThrottleLevelTag = "inputoutputthrottlelevel";
        /// <summary>
        /// Memory property.
        /// </summary>
        private const string MemoryTag = "memory";
        /// <summary>
        /// Priority property.
        /// </summary>
        private const string PriorityTag = "priority";
        /// <summary>
        /// Read only property.
        /// </summary>
        private const string ReadOnlyTag = "readonly";
        /// <summary>
        /// Scheduled task property.
        /// </summary>
        private const string ScheduledTaskTag = "scheduledtask";
        /// <summary>
        /// Start property.
        /// </summary>
        private const string StartTag = "start";
        /// <summary>
        /// Stop when system busy property.
        /// </summary>
        private const string StopWhenSystemBusyTag = "stopwhensystembusy";
        /// <summary>
        /// Type property.
        /// </summary>
        private const string TypeTag = "type";



        /// <summary>
        /// Initializes a new instance of the <see cref="DedupJobSchedule"/> class.
        /// </summary>
        public DedupJobSchedule()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DedupJobSchedule"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public DedupJobSchedule(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public virtual string Name => GetProperty<string>(NameTag);

        /// <summary>
        /// Gets the days.
        /// </summary>
        public virtual int[] Days => GetProperty<int[]>(DaysTag);

        /// <summary>
        /// Gets the duration hours.
        /// </summary>
        public virtual uint DurationHours => GetProperty<uint>(DurationHoursTag);

        /// <summary>
        /// Gets a value indicating whether enabled.
        /// </summary>
        public virtual bool Enabled => GetProperty<bool>(EnabledTag);

        /// <summary>
        /// Gets a value indicating whether is full.
        /// </summary>
        public virtual bool Full => GetProperty<bool>(FullTag);

        /// <summary>
        /// Gets the input and output throttle level.
        /// </summary>
        public virtual uint InputOutputThrottleLevel => GetProperty<uint>(InputOutputThrottleLevelTag);

        /// <summary>
        /// Gets the memory.
        /// </summary>
        public virtual uint Memory => GetProperty<uint>(MemoryTag);

        /// <summary>
        /// Gets the priority.
        /// </summary>
        public virtual uint Priority => GetProperty<uint>(PriorityTag);

        /// <summary>
        /// Gets a value indicating whether the volume is read-only.
        /// </summary>
        public virtual bool ReadOnly => GetProperty<bool>(ReadOnlyTag);

        /// <summary>
        /// Gets the scheduled task.
        /// </summary>
        public virtual string ScheduledTask => GetProperty<string>(ScheduledTaskTag);

        /// <summary>
        /// Gets the start time in raw format.
        /// </summary>
        public virtual string Start => GetProperty<string>(StartTag);

        /// <summary>
        /// Gets the start <see cref="DateTime"/>.
        /// </summary>
        public virtual DateTime StartDateTime
        {
            get
            {
                // A null, empty or whitespace Start gives DateTime.MinValue instead of an
                // exception, so callers must read MinValue as "no start time".
                if (!string.IsNullOrWhiteSpace(Start))
                {
                    // Start holds a DMTF datetime string (yyyymmddHHMMSS.mmmmmmsUUU). The
                    // converter parses it, and a malformed string throws here rather than falling
                    // back to MinValue.
                    return ManagementDateTimeConverter.ToDateTime(Start);
                }

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to stop when the system is busy.
        /// </summary>
        public virtual bool StopWhenSystemBusy => GetProperty<bool>(StopWhenSystemBusyTag);

        /// <summary>
        /// Gets the type.
        /// </summary>
        public virtual uint Type => GetProperty<uint>(TypeTag);
        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;

        /// <summary>
        /// Sets a property by name.
        /// </summary>
        /// <param name="name"> The property name. </param>
        /// <param name="value"> The value. </param>
        public override void SetProperty(string name, object value)
        {
            // Only a DateTime written under the start name is converted, and the name is matched
            // case-insensitively. Every other name or value type passes through unchanged. A null
            // name throws here before the base is reached.
            if (name.Equals(StartTag, StringComparison.OrdinalIgnoreCase) && value is DateTime)
            {
                // Store the value in DMTF form so that the raw Start getter and the StartDateTime
                // parser read back the format they expect. Without this, a DateTime written here
                // would not round-trip.
                value = ManagementDateTimeConverter.ToDmtfDateTime((DateTime) value);
            }

            // Reached for every property, whether or not it was converted above.
            base.SetProperty(name, value);
        }
    }
}
