/*
 * Validates the parameters of a failover cluster install and, when run, first executes a
 * ClusterPrerequisite check. It falls back to the inherited PowerShell execution only when that
 * check does not report success. ValidateParameters is where Failover is added to ModuleList.
 * Every exception is logged through DeploymentLog and rethrown unchanged.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Validation;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Generic cluster install action
    /// </summary>
    public class ClusterInstallAction : PowerShellAction<ClusterInstallResult>
    {
        /// <summary>
        /// Gets or sets cluster name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets node list
        /// </summary>
        public string[] NodeList { get; set; }
        /// <summary>
        /// Gets or sets address list
        /// </summary>
        public IPAddress[] AddressList { get; set; }
        /// <summary>
        /// Gets or sets network list to ignore
        /// </summary>
        public string[] IgnoreNetworkList { get; set; }

        public override bool ValidateParameters()
        {
            // The base result is returned as it is; the checks below can only throw, never change
            // it to false.
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Name)) throw new ActionParameterException("Parameter: Name");

                // NodeList is required: it must be non-empty, contain no blank names and have no
                // duplicates ignoring case, so ["NodeA","nodea"] is rejected.
                if (NodeList == null || NodeList.Length == 0 || NodeList.Any(string.IsNullOrWhiteSpace) || NodeList.Distinct(StringComparer.OrdinalIgnoreCase).Count() != NodeList.Length)
                    throw new ActionParameterException("Parameter: NodeList");

                // AddressList and IgnoreNetworkList are optional, so null passes. A supplied array
                // must be non-empty, without null or blank entries and without duplicates; network
                // names are compared case-sensitively.
                if (AddressList != null)
                {
                    if (AddressList.Length == 0 || AddressList.Any(ip => ip == null) || AddressList.Distinct().Count() != AddressList.Length)
                        throw new ActionParameterException("Parameter: AddressList");
                }

                if (IgnoreNetworkList != null)
                {
                    if (IgnoreNetworkList.Length == 0 || IgnoreNetworkList.Any(string.IsNullOrWhiteSpace) || IgnoreNetworkList.Distinct().Count() != IgnoreNetworkList.Length)
                        throw new ActionParameterException("Parameter: IgnoreNetworkList");
                }

                // Makes sure Failover appears in ModuleList exactly once, creating the list if
                // none was set.
                if (ModuleList == null) ModuleList = new List<Module>();
                if (!ModuleList.Contains(Module.Failover)) ModuleList.Add(Module.Failover);
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }

        public override ClusterInstallResult Execute()
        {
            var result = new ClusterInstallResult();

            try
            {
                // Only Name, NodeList and AddressList are passed to the prerequisite check.
                var validation = new ClusterPrerequisite()
                {
                    Name = Name,
                    NodeList = NodeList,
                    AddressList = AddressList
                }.Execute();

                // If the check succeeds, nothing is installed and an empty result is returned as
                // Success; any other state runs the inherited execution.
                if (validation.State != ResultState.Success)
                {
                    result = base.Execute();

                    if (result == null || result.RawResult == null)
                    {
                        // If there was no result then we know for certain
                        // there was an issue, perhaps the OS needs a 
                        // reboot before the roles can be installed.
                        throw new NullReferenceException();
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Reached only when nothing threw, so Success is set on both the skipped path and the
            // installed path.
            result.State = ResultState.Success;
            return result;
        }
    }
}
