using System;
using System.Net;
using EvveVex.Integrations.Common.Authentication;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Represents a result of an impersonated run execution.
    /// </summary>
    public class ImpersonateRunInstallResult : ActionResult
    {
        /// <summary>
        /// Gets or sets the result of a delagate execution.
        /// </summary>
        public object Result { get; set; }
    }

    /// <summary>
    /// Implements an '[action=installation] ImpersonateRun' action
    /// Usually this action is to call methods as a proxy 
    /// when an account is not permitted to access DSm Server, Cluster, or Datastore.
    /// </summary>
    public class ImpersonateRunInstallAction : SmartDeployment.Common.Entity.Action<ImpersonateRunInstallResult>
    {
        /// <summary>
        /// Gets or sets delegate to execute in the C# way.
        /// This delegate is invoked with invoke thread's credentials.
        /// </summary>
        public Delegate Delegate { get; set; }

        /// <summary>
        /// Gets or sets delegate's arguments in an array form.
        /// </summary>
        public object[] Args { get; set; }

        /// <summary>
        /// Gets or sets credentials in network form.
        /// </summary>
        public NetworkCredential Credential { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // Check if action is not null
                if (Delegate == null)
                {
                    // Only Delegate is required. Args and Credential may be null.
                    throw new ActionParameterException("Parameter: Delegate");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the impersonated run action
        /// </summary>
        /// <returns >The result of the impersonated run execution.</returns>
        public override ImpersonateRunInstallResult Execute()
        {
            // The base may return null; a fresh result lets Result and State be set.
            ImpersonateRunInstallResult result = base.Execute() ?? new ImpersonateRunInstallResult();

            // Without a Credential the delegate runs under the current identity via DynamicInvoke.
            // DynamicInvoke wraps a thrown exception in TargetInvocationException. Args must match
            // the delegate signature in count and type; null suits a parameterless delegate.
            try
            {
                // invoke the delegate
                result.Result = Credential == null
                    ? Delegate.DynamicInvoke(Args)
                    : ImpersonationContext.Run(Credential.ToDomainCredential(), Delegate, Args);
            }
            catch (Exception ex)
            {
                // Callers such as the file actions catch and log the same exception again.
                DeploymentLog.Write(ex);
                throw;
            }
        
            result.State = ResultState.Success;

            return result;
        }
    }
}
