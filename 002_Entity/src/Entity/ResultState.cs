namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Action result state.
    /// </summary>
    public enum ResultState
    {
        /// <summary>
        /// Failed is 0 and Passed is 1, so a default-valued state reads as Failed.
        /// </summary>
        Failed,
        Passed,
        PartiallyPassed = 2,
        Unknown = int.MaxValue,

        // Other names the actions use for the same outcomes.
        Success = Passed,
        Succeeded = Passed,
        Completed = Passed,
        Successful = Passed,
        Ok = Passed,
        Validated = Passed,
        Complete = Passed,
        Succeed = Passed,
        PerformedSuccessful = Passed,
        Error = Failed,
        Failure = Failed,
        Blocker = Failed,
        Warning = PartiallyPassed
    }
}
