namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Action result state.
    /// </summary>
    public enum ResultState
    {
        Failed,
        Passed,
        PartiallyPassed = 2,
        Unknown = int.MaxValue
    }
}
