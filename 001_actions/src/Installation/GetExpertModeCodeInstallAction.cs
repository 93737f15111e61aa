using System;
using System.IO;
using System.Reflection;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Get expert mode code result
    /// </summary>
    public class GetExpertModeCodeInstallResult : ActionResult
    {
        /// <summary>
        /// Get expert mode code
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// Get expert mode code action
    /// </summary>
    public class GetExpertModeCodeInstallAction : SmartDeployment.Common.Entity.Action<GetExpertModeCodeInstallResult>
    {
        // provider's settings
        private const string AssemblyFileName = "EvveVex.Executive.ServiceModel.dll";
        private const string Namespace = "EvveVex.Executive.ServiceModel";
        /// <summary>
        /// Constants are resolved at compile time, so using TypeName before its declaration is
        /// valid.
        /// </summary>
        private const string FullTypeName = Namespace + "." + TypeName;
        private const string TypeName = "ExpertModeKeyGenerator";
        private const string Method = "GetExpertModeCode";

        /// <summary>
        /// Gets or sets the installation path of the SANsymphony
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid
        /// </summary>
        /// <returns>True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // check if InstallPath is not empty
                if (string.IsNullOrWhiteSpace(InstallPath))
                {
                    throw new ActionParameterException("Parameter: InstallPath");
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
        /// Executes the action.
        /// </summary>
        /// <returns>Result of the action execution.</returns>
        public override GetExpertModeCodeInstallResult Execute()
        {
            GetExpertModeCodeInstallResult result = base.Execute() ?? new GetExpertModeCodeInstallResult();

            try
            {
                // InstallPath must point to a directory readable from this machine. LoadFrom loads
                // the assembly into the current process.
                var dsm = Assembly.LoadFrom(Path.Combine(InstallPath, AssemblyFileName));
                // If the type or method is absent, GetType or GetMethod yields null, and the next
                // step then fails with NullReferenceException, logged and rethrown.
                MethodInfo method = dsm.GetType(FullTypeName).GetMethod(Method);

                // A null target and null arguments require a static, parameterless method. A
                // non-string return value throws InvalidCastException.
                result.Code = (string) method.Invoke(null, null);
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;

            return result;
        }
    }
}
