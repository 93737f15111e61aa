/*
 * Confirms that the cluster on ComputerName has a scale-out file server whose name matches Name.
 * ValidateParameters must accept Name before Execute runs. Execute fetches the cluster with the
 * shared Credential and marks Success on a case-insensitive name match. Any other outcome leaves
 * the base state unchanged, and errors are logged and rethrown.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ClusterScaleOutFileServerResult : RemotePrerequisiteResult
    { }

    public class ClusterScaleOutFileServerPrerequisite : RemotePrerequisite<ClusterScaleOutFileServerResult>
    {
        #region Overrides of RemotePrerequisite<ClusterScaleOutFileServerResult>

        public string Name { get; set; }

        /// <summary>
        /// The base result is passed through unchanged. A blank Name is reported only by throwing
        /// ActionParameterException, which the catch logs and rethrows, so this override never
        /// turns the result to false itself.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    throw new ActionParameterException("Parameter: Name");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        public override ClusterScaleOutFileServerResult Execute()
        {
            ClusterScaleOutFileServerResult result = base.Execute() ?? new ClusterScaleOutFileServerResult();

            try
            {
                var cluster =
                    ClusterContext.Get(ComputerName, Credential);

                if (cluster != null)
                {
                    // The first group whose name equals Name, ignoring case, counts. With no
                    // match, or no cluster at all, the result keeps its earlier state.
                    var @group =
                        cluster.ScaleOutFileServers.FirstOrDefault(g => g.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));

                    if (@group != null)
                    {
                        result.State = ResultState.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        #endregion
    }
}
