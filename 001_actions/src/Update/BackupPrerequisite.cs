/*
 * Checks each server of the local server group, or only the one named by ServerId, for a backup
 * folder that is an absolute local file path and that can be created under the caller's
 * credentials. A server with no folder is given InstallPath\Recovery, and that value is written
 * back to the service. Running the check therefore changes server settings. Each folder is
 * converted with ToAdminShare and created while impersonating. The loop stops at the first failing
 * server and records its host name and message. State becomes Successful only when no server
 * failed.
 */
using System;
using System.IO;
using System.Linq;
using EvveVex.Executive;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using ServiceProxy = EvveVex.SmartDeployment.Common.Executive.ServiceProxy;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class BackupResult : ExecutivePrerequisiteResult
    {
        public bool DefaultFolderUsed { get; set; }
        public string FailedServer { get; set; }

        public string FailedMessage { get; set; }

        /// <summary>
        /// Host names of the servers that were given the default Recovery folder during this run.
        /// </summary>
        public System.Collections.Generic.List<string> DefaultFolderServers { get; set; }
        public bool DefaultFolderAllServer { get; set; }
    }
    public class BackupPrerequisite : ExecutivePrerequisite<BackupResult>
    {
        public string ServerId { get; set; }

        public override BackupResult Execute()
        {
            BackupResult result = base.Execute() ?? new BackupResult();
            try
            {
                var svc = ServiceProxy.Connect(
                ComputerName,
                Credential).StorageProxy;

                var ourGroup = svc.GetServerGroups().First(g => g.OurGroup);
                var servers = svc.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id)).ToArray();

                if (!string.IsNullOrWhiteSpace(ServerId))
                {
                    // A ServerId that matches no server makes First throw, and the outer catch
                    // logs and rethrows it instead of returning a failed result. The same happens
                    // at the line above when no group is flagged OurGroup.
                    servers = new[] { servers.First(s => s.Id.Equals(ServerId, StringComparison.OrdinalIgnoreCase)) };
                }

                result.FailedServer = null;
                result.DefaultFolderServers = new System.Collections.Generic.List<string>();
                result.DefaultFolderAllServer = false;

                foreach (ServerHostData server in servers)
                {
                    string serverBackupPath = server.BackupStorageFolder;
                    if (string.IsNullOrWhiteSpace(serverBackupPath))
                    {
                        // Example: an InstallPath of C:\Program Files\X gives C:\Program
                        // Files\X\Recovery, which is saved for the server before it is checked.
                        serverBackupPath = Path.Combine(server.InstallPath, "Recovery");
                        svc.SetBackupStorageFolder(server.Id, serverBackupPath);
                        result.DefaultFolderServers.Add(server.HostName);
                        result.DefaultFolderUsed = true;
                    }

                    Uri uri = new Uri(serverBackupPath);

                    // Only an absolute file URI that IsLoopback accepts passes. A relative path
                    // never reaches this test, because the Uri constructor throws on it.
                    if(uri.IsAbsoluteUri == false || uri.IsFile == false || uri.IsLoopback == false)
                    {
                        result.FailedServer = server.HostName;
                        result.FailedMessage = Properties.Resources.BackUpFolderWrongFormat;
                        break;
                    }

                    // The LocalPath of the converted URI is the directory that gets created under
                    // this.Credential.
                    uri = uri.ToAdminShare(server.HostName);
                    System.Action installer = () =>
                    {
                        Directory.CreateDirectory(uri.LocalPath);
                    };

                    ImpersonateRunInstallAction action = new ImpersonateRunInstallAction
                    {
                        Delegate = installer,
                        Credential = this.Credential
                    };

                    // A creation error is recorded rather than rethrown. Later servers are then
                    // not checked, and the result stays unsuccessful.
                    try
                    {
                        action.Execute();
                    }
                    catch(Exception e)
                    {
                        result.FailedServer = server.HostName;
                        result.FailedMessage = e.Message;
                        break;
                    } 
                }

                // Compared with servers.Length, which also counts servers never reached after a
                // break. With zero servers both counts are 0, so DefaultFolderAllServer becomes
                // true.
                if(result.DefaultFolderServers.Count == servers.Length)
                {
                    result.DefaultFolderAllServer = true;
                }

                // On a format or creation failure, State keeps whatever base.Execute() set.
                if(string.IsNullOrWhiteSpace(result.FailedServer))
                {
                     result.State = ResultState.Successful;
                }
            }
            catch (Exception ex)
            {
                Common.Logging.DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
