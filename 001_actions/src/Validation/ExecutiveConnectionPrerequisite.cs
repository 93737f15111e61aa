/*
 * Connects to the executive service on ComputerName and reports the server group marked as the
 * local one, together with the host names of its member servers. Execute fetches the storage
 * proxy, picks that group and filters the servers by its Id. It sets Success once the group data
 * is built, and any failure is logged and rethrown.
 */
using System;
using System.Linq;

using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ServerGroupData
    {
        #region Properties

        public string Id { get; set; }

        public string Alias { get; set; }

        public string[] HostNames { get; set; }

        #endregion
    }

    public class ExecutiveConnectionResult : ExecutivePrerequisiteResult
    {
        #region Properties

        public ServerGroupData ServerGroup { get; set; }

        #endregion
    }

    public class ExecutiveConnectionPrerequisite : ExecutivePrerequisite<ExecutiveConnectionResult>
    {
        #region Implementation of IAction<ExecutiveConnectionResult>

        public override ExecutiveConnectionResult Execute()
        {
            ExecutiveConnectionResult result = base.Execute() ?? new ExecutiveConnectionResult();

            try
            {
                var storageProxy =
                    ServiceProxy.Connect(
                        ComputerName,
                        Credential
                        ).StorageProxy;

                // First throws when no group has OurGroup set; that exception is logged and
                // rethrown, so the result never reaches Success.
                ServerHostGroupData ourGroup = storageProxy.GetServerGroups().First(g => g.OurGroup);

                // Servers are matched by exact GroupId equality with the chosen group's Id.
                var servers =
                    storageProxy.GetServers().
                        Where(s => s.GroupId.Equals(ourGroup.Id));

                // ToArray runs the deferred server filter at this point. A group with no servers
                // yields an empty HostNames array, not null.
                result.ServerGroup = new ServerGroupData
                {
                    Id        = ourGroup.Id,
                    Alias     = ourGroup.Alias,
                    HostNames = servers.Select(s => s.HostName).ToArray()
                };

                // Success is set only after the proxy calls and group assembly have all completed
                // without throwing.
                result.State = ResultState.Success;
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
