/*
 * Enums for deduplication settings and jobs. Most start at 1, so a zero default names no member.
 * DedupJobDays starts at 0 and matches System.DayOfWeek, from Sunday 0 to Saturday 6.
 */
namespace EvveVex.SmartDeployment.Actions.Deduplication
{
    public enum DedupVolumeUsageType
    {
        Default = 1,
        HyperV = 2,
    }
    public enum DedupJobInputOutputThrottleLevel
    {
        None = 1,
        Low,
        Medium,
        High,
        Maximum,
    }
    public enum DedupJobPriority
    {
        Low = 1,
        Normal,
        High,
    }
    public enum JobType
    {
        Optimization = 1, // 0x00000001
        GarbageCollection = 2, // 0x00000002
        Scrubbing = 3, // 0x00000003
        Unoptimization = 4, // 0x00000004
    }
    public enum DedupJobDays
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
    }
}
