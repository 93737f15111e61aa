/*
 * Actions run against remote Windows targets and Proxmox VE nodes. RunCustomScriptInstallAction
 * runs a local PowerShell script in place, or copies it to a fresh folder on a remote target, runs
 * it through ProcessInstallAction and deletes it. AddSSYStorageClass picks a virtual disk template
 * name from the SSY server and polls the server's REST servers endpoint. It then replaces the
 * Proxmox storage entry over SSH with ssy-plugin and checks that every node can discover every
 * target port over iSCSI, repeating the add up to three times. InstallProxmoxPlugin installs a
 * .deb package that already sits on the node and deletes the package file after a successful
 * install.
 */
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Engine.Common;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Actions.Properties;
using System.Net.Http;
using System.Net.Http.Headers;
using ProxmoxVE;

namespace EvveVex.SmartDeployment.Actions.Installation
{

    /// <summary>
    /// Runs one PowerShell script with a time limit and treats a non-zero exit code as failure,
    /// whether the script runs locally or remotely.
    /// </summary>
    public class RunCustomScriptInstallAction : RemoteAction<RunCustomScriptInstallResult>
    {
        #region Fields

        /// <summary>
        /// 600000 ms. ValidateParameters substitutes this value for any TimeOut of zero or below.
        /// </summary>
        private const int DefaultTimeOut = 10 * 60 * 1000;    //  10 min

        #endregion

        #region Properties

        /// <summary>
        /// Path on the machine running this action. The file must exist here even for a remote
        /// target, because it is copied from here.
        /// </summary>
        public string ScriptFilePath { get; set; }

        public int TimeOut { get; set; }

        #endregion

        #region Overriden members

        /// <summary>
        /// Besides checking the file, this method normalises TimeOut. If Execute runs without it, a
        /// TimeOut left at 0 makes the local WaitForExit(0) give up at once and end in a
        /// TimeoutException.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool ret = base.ValidateParameters();

            try
            {
                if (!File.Exists(ScriptFilePath))
                {
                    throw new ActionParameterException("Parameter: ScriptFilePath");
                }
                if (TimeOut <= 0)
                {
                    TimeOut = DefaultTimeOut;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return ret;
        }

        public override RunCustomScriptInstallResult Execute()
        {
            RunCustomScriptInstallResult ret = base.Execute() ?? new RunCustomScriptInstallResult();

            try
            {
                // Get the absolute path to the script.
                string scriptFilePath = Path.GetFullPath(ScriptFilePath);

                if (IsLocal())
                {
                    // Local run: the script starts directly, wrapped in escaped quotes so a path
                    // containing spaces stays one argument.
                    using (var psi = Process.Start("powershell.exe", "-ExecutionPolicy Bypass -Command \"& \\\"" + scriptFilePath + "\\\" \""))
                    {
                        // Wait specified amount of time for process to exit.
                        if (psi.WaitForExit(TimeOut) == false)
                        {
                            //  Kill the process
                            try
                            {
                                // A failed kill is only logged, so the TimeoutException below is
                                // still thrown.
                                psi.Kill();
                            }
                            catch (Exception ex)
                            {
                                DeploymentLog.Write(ex);
                            }

                            //  Throw timeout error
                            throw new TimeoutException();
                        }

                        // Check exit code.
                        if (psi.ExitCode != 0)
                        {
                            // Exit code 1, for example, becomes "Process exit code: 1", which the
                            // outer catch logs and rethrows.
                            throw new ProcessExitCodeException(string.Format("Process exit code: {0}", psi.ExitCode));
                        }
                    }
                }
                else
                {
                    // Distribute scripts file.
                    string remoteScriptFilePath = Distribute();

                    // Run custom script on the remote machine.
                    string cmd = "powershell.exe -ExecutionPolicy Bypass -Command \"& \\\"" + remoteScriptFilePath + "\\\" \"";
                    // TimeOut is passed on to the remote process. The return code is checked here
                    // and turned into ProcessExitCodeException.
                    var cmdRunner = new ProcessInstallAction()
                    {
                        ComputerName = ComputerName,
                        Credential = Credential,
                        TimeOut = TimeOut,
                        ThrowIfReturnNotNull = false,
                        CommandLine = cmd ?? ""
                    };
                    try
                    {
                        ProcessInstallResult processResult = cmdRunner.Execute();

                        if (processResult.ReturnCode != 0)
                        {
                            throw new ProcessExitCodeException(string.Format("Process exit code: {0}", processResult.ReturnCode));
                        }
                    }
                    finally
                    {
                        // Remove the copied over script.
                        try
                        {
                            // The copied script is removed whether the run succeeded or failed. A
                            // cleanup error is only logged as a warning, so it cannot hide the
                            // script's result.
                            Clear(remoteScriptFilePath);
                        }
                        catch (Exception proccesCleaupExc)
                        {
                            DeploymentLog.Write(proccesCleaupExc, LogEntryType.Warning);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            ret.State = ResultState.Successful;

            return ret;
        }

        #endregion

        #region Private methods

        //  Distribute the script file to a new folder on the system drive of the remote target machine
        private string Distribute()
        {
            // Get system drive from remote target.
            string devicePath = new GetSystemInfoInstallAction()
            {
                ComputerName = ComputerName,
                Credential = Credential
            }.Execute().SystemDrive;

            // Determine specific remote path.
            string remoteFilePath = Path.Combine(devicePath + Path.DirectorySeparatorChar, Guid.NewGuid().ToString("N"), Path.GetFileName(ScriptFilePath) ?? "");

            // Initialize/configure custom script file distribution action.
            new DistributeFileInstallAction
            {
                ComputerName = ComputerName,
                Credential = Credential,
                SourcePath = ScriptFilePath,
                DestinationPath = remoteFilePath,
                SkipIfExists = false,
                Overwrite = true
            }.Execute();

            // With SystemDrive "C:", the path is C:\ plus a 32-hex-digit GUID folder plus the
            // script's file name, such as C:\<guid>\setup.ps1. The unique folder keeps separate
            // runs apart.
            return remoteFilePath;
        }

        /// <summary>
        /// Deletes the copied script and, through DeleteDirectoryIfEmpty, asks for the emptied GUID
        /// folder to be removed as well.
        /// </summary>
        private void Clear(string path)
        {
            new DeleteFileInstallAction()
            {
                ComputerName = ComputerName,
                Credential = Credential,
                DeleteDirectoryIfEmpty = true,
                Path = path
            }.Execute();
        }

        #endregion

    }

    public class SSYStorageClassResult : ExecutivePrerequisiteResult
    {
        public SSYStorageClassResult() { }
    }
    /// <summary>
    /// Registers the SSY storage on a Proxmox node through ssy-plugin over SSH. It succeeds only
    /// when the add command works and every listed node then discovers every target port over
    /// iSCSI.
    /// </summary>
    public class AddSSYStorageClass : ExecutivePrerequisite<SSYStorageClassResult>
    {
        /// <summary>
        /// Attempt count shared by the add-and-validate loop in Execute and the GET loop in
        /// CallRestApiForCacheRefresh.
        /// </summary>
        private int retryLimit = 3;
        /// <summary>
        /// Each entry must hold "IpAddress" and "Name" keys, because ValidateIscsiConnections reads
        /// both by indexer.
        /// </summary>
        public List<Dictionary<string, string>> TargetPorts { get; set; }
        /// <summary>
        /// Comma-separated addresses. The first one is queried for templates and REST, and the
        /// whole string is passed to ssy-plugin.
        /// </summary>
        public string VMips { get; set; }
        public string VMUserName { get; set; }
        public string VMPassword { get; set; }
        /// <summary>
        /// Comma-separated node names. They are trimmed before each iSCSI scan and passed to
        /// ssy-plugin as one string.
        /// </summary>
        public string Nodes { get; set; }
        public bool isAutoCreatePool { get; set; }
        public string NodeUsername { get; set; }
        public string NodePassword { get; set; }

        public override SSYStorageClassResult Execute()
        {
            string templateName = "";
            string ssyIpAddress = VMips.Split(',')[0];

            SSYStorageClassResult ret = base.Execute() ?? new SSYStorageClassResult();
            // The template name comes from the server only when a pool is auto-created; otherwise
            // the fixed name "dummy" is used.
            if (isAutoCreatePool)
            {
                try
                {
                    var templates = Common.Executive.ServiceProxy.Connect(ssyIpAddress, Credential).StorageProxy.GetVirtualDiskTemplates();
                    if (templates == null || templates.Length<1)
                    {
                        DeploymentLog.Write("No virtual disk templates found. Adding storage class with dummy template.");
                        templateName = "dummy";
                    } 
                    else
                    {
                        // The first template's Alias is used. That name is both the storage name
                        // and the template name in the commands below.
                        templateName = templates?.Select(p => p.Alias)?.FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    // A failed template lookup stops the action before any SSH work starts.
                    Log.LogInfo(ex.Message);
                    throw;
                }
                
            }
            else
            {
                DeploymentLog.Write("Disk pool not created. Adding storage class with dummy template.");
                templateName = "dummy";
            }
            //Retry Cache until its refreshed
            CallRestApiForCacheRefresh().Wait();
            string cmd = "ssy-plugin ssy --SSYname " + QuoteShellArgument(templateName) + " --SSYipAddress " + QuoteShellArgument(VMips) + " --SSYusername " + QuoteShellArgument(VMUserName) + " --SSYpassword " + QuoteShellArgument(VMPassword) + " --vdTemplateName " + QuoteShellArgument(templateName) + " --nodes " + QuoteShellArgument(Nodes) + " --default 1";
            // The logged copy below replaces the password with as many asterisks as it has
            // characters, so an 8-character password appears as ********. The real cmd is never
            // logged.
            string cmdpass = new string('*', VMPassword.Length);
            string cmdp = "ssy-plugin ssy --SSYname " + QuoteShellArgument(templateName) + " --SSYipAddress " + QuoteShellArgument(VMips) + " --SSYusername " + QuoteShellArgument(VMUserName) + " --SSYpassword " + cmdpass + " --vdTemplateName " + QuoteShellArgument(templateName) + " --nodes " + QuoteShellArgument(Nodes) + " --default 1";
            // Removes the storage entry named after the template, so each attempt re-adds it from
            // nothing.
            string removecmd = "pvesm remove " + QuoteShellArgument(templateName);

            // SSH logs in with NodeUsername and NodePassword rather than the action's Credential.
            using (var client = new SshClient(ComputerName, NodeUsername, NodePassword))
            {
                try
                {
                    client.Connect();

                    if (!client.IsConnected)
                    {
                        throw new Exception
                            (
                                string.Format
                                (
                                    Resources.SshclientNotConnected,
                                    ComputerName
                                )
                            );
                    }
                    var proxmoxClient = ProxmoxClusterClient.GetClient();
                    Log.LogInfo("Executing command to add SANsymphony storage class: " + cmdp);
                    // Each pass removes, adds, then validates. A failed add moves on to the next
                    // pass, a failed validation removes the entry and retries, and after three
                    // passes the result keeps its base state.
                    for (int i = 0; i < retryLimit; i++)
                    {
                        // This result is ignored, because the entry may not exist yet.
                        ProxmoxSSH.RunSshCommand(client, removecmd, "Remove SANsymphony storage class if it exists already", ComputerName);
                        if (ProxmoxSSH.RunSshCommand(client, cmd, "Add SANsymphony storage class", ComputerName))
                        {
                            if (ValidateIscsiConnections(proxmoxClient)) {
                                ret.State = ResultState.Successful;
                                return ret;
                            }
                            else
                            {
                                if (!ProxmoxSSH.RunSshCommand(client, removecmd, "Remove SANsymphony storage class", ComputerName))
                                {
                                    // If the cleanup remove fails, retrying stops and the result
                                    // returns without Successful.
                                    return ret;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a failed connect, is rethrown as a plain Exception
                    // that carries only the message.
                    throw new Exception (e.Message);
                }
                finally
                {
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                    }
                }
            }
            return ret;
        }

        private static string QuoteShellArgument(string value)
        {
            // Wraps the value in single quotes and turns each embedded quote into '\'' so the
            // shell reads it literally. O'Neil becomes 'O'\''Neil', and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Returns true only when every target port yields a target name on every node. Any scan
        /// error, thrown exception or empty result across three tries returns false at once.
        /// </summary>
        private bool ValidateIscsiConnections(ProxmoxVE.ProxmoxClient client)
        {
            foreach (var target in this.TargetPorts)
            {
                var ipAddress = target["IpAddress"];
                var name = target["Name"];
                foreach (var node in Nodes.Split(',').Select(n => n.Trim()))
                {
                    try
                    {
                        string iqnValue = null;

                        // Up to three scans per node and port. A scan the API reports as
                        // unsuccessful fails at once without a retry.
                        for (int i = 0; i < 3; i++)
                        {
                            var scanIscsi = client.Nodes.ScanISCSI(node, ipAddress);
                            scanIscsi.Wait();
                            if (!scanIscsi.Result.IsSuccess)
                            {
                                Log.LogInfo($"Failed to scan iSCSI target {name} at {ipAddress}: " + scanIscsi.Result.ReasonPhrase);
                                return false;
                            }
                            var targetarray = scanIscsi.Result.ResponseContent?.data;
                            if (targetarray != null &&
        targetarray.Count > 0 &&
        targetarray[0] != null)
                            {
                                // The first entry's "target" field is taken as the IQN, and a
                                // non-empty value ends the retries.
                                iqnValue = targetarray[0].GetString("target");
                                if (
                                    !string.IsNullOrEmpty(
                                        iqnValue
                                    )
                                )
                                {
                                    break;
                                } 
                            }

                            // Reached when the scan succeeded but returned no target name. The
                            // loop waits 3 s before the next of its three scans.
                            Log.LogInfo($"Failed to get iSCSI target {name} details at {ipAddress}: " + scanIscsi.Result.ReasonPhrase + ", retrying...");
                            Thread.Sleep(3000);
                        }

                        // Still null after three scans means the node cannot see this port, so
                        // validation fails.
                        if (iqnValue == null)
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogInfo($"Failed to scan iSCSI target {name} at {ipAddress}: " + ex.Message);
                        return false;
                    }
                }
            }

            return true;
        }

 

        /// <summary>
        /// Sends GET requests to the first server's servers endpoint until one returns a success
        /// status or retryLimit attempts are used up. Execute blocks on it before touching the
        /// node.
        /// </summary>
        public async Task CallRestApiForCacheRefresh()
        {
            // Use the first IP address.
            string ssyIpAddress = VMips.Split(',')[0];

            // Any exception ends the refresh quietly, and Execute goes on to add the storage class
            // either way.
            try
            {
                var handler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return true; }
                };
                using (var client = new HttpClient(handler))
                {
                    // Encode credentials
                    var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{VMUserName}:{VMPassword}"));

                    // Basic authentication, built from the ASCII bytes of "user:password" encoded
                    // as Base64.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
                    // ServerHost names the same first address that the URL targets.
                    client.DefaultRequestHeaders.Add("ServerHost", ssyIpAddress ?? "");

                    string url = $"https://{ssyIpAddress}/RestService/rest.svc/1.0/servers";

                    for (int i=0; i<retryLimit; i++)
                    {
                        var response = await client.GetAsync(url);

                        if (response.IsSuccessStatusCode)
                        {
                            break;
                        }
                    }
                }


            }
            catch (Exception)
            {

            }
        }

    }

    public class InstallPluginResult : RemoteActionResult
    {
        public InstallPluginResult() { }
    }
    /// <summary>
    /// Installs the SSY plugin package on a Proxmox node over SSH with dpkg. The package must
    /// already be uploaded to RemoteDebPath.
    /// </summary>
    public class InstallProxmoxPlugin : RemoteAction<InstallPluginResult>
    {
        /// <summary>
        /// Default upload location. The value is single-quoted before use, so a path containing
        /// spaces or quotes still reaches dpkg as one argument.
        /// </summary>
        public string RemoteDebPath { get; set; } = "/tmp/ssy-plugin.deb";

        public override InstallPluginResult Execute()
        {
            InstallPluginResult ret = base.Execute() ?? new InstallPluginResult();
            
            // Unlike AddSSYStorageClass, the SSH login here uses the action's Credential.
            using (var client = new SshClient(ComputerName, this.Credential.UserName, this.Credential.Password))
            {
                try
                {
                    client.Connect();

                    if (!client.IsConnected)
                    {
                        throw new Exception
                            (
                                string.Format
                                (
                                    Resources.SshclientNotConnected,
                                    ComputerName
                                )
                            );
                    }

                    // Same quoting as QuoteShellArgument: wrapped in single quotes, with each
                    // embedded quote turned into '\''.
                    string remoteDebPathFileName = "'" + (RemoteDebPath ?? string.Empty).Replace("'", "'\\''") + "'";

                    // On failure the package is removed to undo a partial install, and the result
                    // returns without Successful. The .deb file is left in place.
                    if (!ProxmoxSSH.RunSshCommand(client, "dpkg -i " + remoteDebPathFileName, "Install Evvevex Storage Plugin", this.ComputerName))
                    {
                        Log.LogInfo("Plugin installation failed on:" + this.ComputerName);
                        ProxmoxSSH.RunSshCommand(client, "dpkg -r " + remoteDebPathFileName, "Remove improper failed installation", this.ComputerName);
                        return ret;
                    }
                    else
                    {
                        // Success is set before the cleanup command, so a failed rm -f does not
                        // change the result.
                        ret.State = ResultState.Successful;
                        ProxmoxSSH.RunSshCommand(client, "rm -f " + remoteDebPathFileName, "Remove uploaded deb", this.ComputerName);
                    }
                }
                catch (Exception e)
                {
                    // SSH and connect errors are rethrown as a plain Exception that carries only
                    // the message.
                    throw new Exception(e.Message);
                }
                finally
                {
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                    }
                }
            }
            
            return ret;
        }
    }

}
