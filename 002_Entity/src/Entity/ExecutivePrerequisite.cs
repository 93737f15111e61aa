namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an executive prerequisite.
    /// </summary>
    public abstract class ExecutivePrerequisite : ExecutivePrerequisite<IExecutivePrerequisiteResult>, IExecutivePrerequisite
    {
        /// <summary>
        /// Fixes the result type to IExecutivePrerequisiteResult.
        /// </summary>
        protected ExecutivePrerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of an executive prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class ExecutivePrerequisite<TResultType> : RemotePrerequisite<TResultType>, IExecutivePrerequisite<TResultType> where TResultType : IExecutivePrerequisiteResult
    {
        /// <summary>
        /// Derives from RemotePrerequisite, so it gets WaitResultState polling and a localhost
        /// default computer name.
        /// </summary>
        protected ExecutivePrerequisite()
        {
        }
    }
}
