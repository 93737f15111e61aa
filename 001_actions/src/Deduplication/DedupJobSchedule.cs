/*
 * Holds a snapshot of one deduplication job schedule on a host. Days, DurationHours, Enabled and
 * Start are writable. Each of these setters sends the new value to the host through
 * DedupContext.CustomizeJobSchedule, then stores the value from the object that call returns
 * rather than the value assigned. All other properties are fixed at construction.
 */
using System;

namespace EvveVex.SmartDeployment.Actions.Deduplication
{
    public class DedupJobSchedule : DedupElement
    {
        /// <summary>
        /// Backing fields for the four writable properties; only the constructor and the setters
        /// write them.
        /// </summary>
        private DedupJobDays[] _days;
        private uint _durationHours;
        private bool _enabled;
        private DateTime _start;

        public DedupJobSchedule(string hostName, string name, JobType type, bool stopWhenSystemBusy,
            DateTime start, string scheduledTask, bool readOnly, DedupJobPriority priority,
            uint memory, DedupJobInputOutputThrottleLevel inputOutputThrottleLevel, bool full, 
            bool enabled, uint durationHours, DedupJobDays[] days) 
            : base(hostName, name)
        {
            _days = days;
            _durationHours = durationHours;
            _enabled = enabled;
            Full = full;
            InputOutputThrottleLevel = inputOutputThrottleLevel;
            Memory = memory;
            Priority = priority;
            ReadOnly = readOnly;
            ScheduledTask = scheduledTask;
            _start = start;
            StopWhenSystemBusy = stopWhenSystemBusy;
            Type = type;
        }

        public virtual DedupJobDays[] Days
        {
            get
            {
                return _days;
            }
            set
            {
                // Looks the schedule up again by HostName and Name, using this object's
                // Credential. If no schedule on the host has that name, the lookup throws and the
                // field keeps its old value.
                var dedupJobSchedule = DedupContext.CustomizeJobSchedule(HostName, Name, nameof(Days), value, Credential);

                // Stores what the returned copy reports, not the assigned value.
                _days = dedupJobSchedule.Days;
            }
        }

        public virtual uint DurationHours
        {
            get
            {
                return _durationHours;
            }
            set
            {
                var dedupJobSchedule = DedupContext.CustomizeJobSchedule(HostName, Name, nameof(DurationHours), value, Credential);

                _durationHours = dedupJobSchedule.DurationHours;
            }
        }

        public virtual bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                var dedupJobSchedule = DedupContext.CustomizeJobSchedule(HostName, Name, nameof(Enabled), value, Credential);

                _enabled = dedupJobSchedule.Enabled;
            }
        }

        /// <summary>
        /// Read-only snapshot values. The host is not queried again, so they go stale if the
        /// schedule changes elsewhere.
        /// </summary>
        public virtual bool Full { get; private set; }

        public virtual DedupJobInputOutputThrottleLevel InputOutputThrottleLevel { get; private set; }

        public virtual uint Memory { get; private set; }

        public virtual DedupJobPriority Priority { get; private set; }

        public virtual bool ReadOnly { get; private set; }

        public virtual string ScheduledTask { get; private set; }

        public virtual DateTime Start
        {
            get
            {
                return _start;
            }
            set
            {
                var dedupJobSchedule = DedupContext.CustomizeJobSchedule(HostName, Name, nameof(Start), value, Credential);

                _start = dedupJobSchedule.Start;
            }
        }

        public virtual bool StopWhenSystemBusy { get; private set; }

        public virtual JobType Type { get; private set; }
    }
}
