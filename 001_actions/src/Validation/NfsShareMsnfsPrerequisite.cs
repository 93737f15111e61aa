/*
 * Checks that an NFS export with a given alias and path exists, using the MSNFS_Export WMI class
 * in the root\msnfs namespace. Execute connects to the node returned by GetPathActiveNode, queries
 * exports whose alias or path matches, and judges only the first returned export. Matching both
 * fields gives Ok, matching one gives Warning, and no export leaves the state from the base
 * result.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

using System.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the for NFS share prerequisite.
    /// </summary>
    internal class NfsShareMsnfsPrerequisite : __NfsSharePrerequisite
    {
        #region - Execution -

        public override NfsShareResult Execute()
        {
            NfsShareResult result = base.Execute() ?? new NfsShareResult();

            ConnectionOptions connectionOptions = new ConnectionOptions();

            // When no user name is given the options stay empty and WMI connects as the calling
            // identity.
            if (this.Credential != null && !string.IsNullOrWhiteSpace(this.Credential.UserName))
            {
                connectionOptions.Username = this.Credential.UserName;
                connectionOptions.Password = this.Credential.Password;
            }

            // The target node comes from GetPathActiveNode rather than directly from ComputerName.
            string computerName = GetPathActiveNode();

            string managementPath = string.Format(@"\\{0}\root\msnfs", computerName);

            try
            {
                ManagementScope scope = new ManagementScope(managementPath, connectionOptions);
                scope.Connect();

                // Name maps to Alias and Path to PathName; backslashes are doubled and quotes
                // escaped for WQL, e.g. E:\nfs becomes 'E:\\nfs'. The OR returns exports that
                // match on either field alone.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new SelectQuery("MSNFS_Export", string.Format("Alias = '{0}' OR PathName = '{1}'", this.Name.Replace("\\", "\\\\").Replace("'", "\\'"), this.Path.Replace("\\", "\\\\").Replace("'", "\\'")))))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject share in collection.OfType<ManagementObject>())
                    {
                        using (share)
                        {
                            string actualPath = (string)share["PathName"];
                            string actualName = (string)share["Alias"];

                            // Any returned export matched at least one field, so Warning applies
                            // before the stricter check below.
                            result.State = ResultState.Warning;

                            // Ok needs both alias and path equal, ignoring case.
                            if (this.Path.Equals(actualPath, StringComparison.OrdinalIgnoreCase) && this.Name.Equals(actualName, StringComparison.OrdinalIgnoreCase))
                            {
                                result.State = ResultState.Ok;
                            }

                            result.ActualPath = actualPath;
                            result.ActualName = actualName;

                            // Only the first export in the collection is judged, and its values
                            // are reported as the actual ones.
                            break;
                        }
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
