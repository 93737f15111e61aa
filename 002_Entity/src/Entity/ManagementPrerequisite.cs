namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a management prerequisite.
    /// </summary>
    public abstract class ManagementPrerequisite : ManagementPrerequisite<IManagementPrerequisiteResult>, IManagementPrerequisite
    {
        /// <summary>
        /// Fixes the result type to IManagementPrerequisiteResult.
        /// </summary>
        protected ManagementPrerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of a management prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class ManagementPrerequisite<TResultType> : RemotePrerequisite<TResultType>, IManagementPrerequisite<TResultType> where TResultType : IManagementPrerequisiteResult
    {
        /// <summary>
        /// Derives from RemotePrerequisite, so it gets WaitResultState polling and a localhost
        /// default computer name.
        /// </summary>
        protected ManagementPrerequisite()
        {
        }
    }
}
