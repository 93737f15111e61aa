/*
 * Copies a local .deb package to a folder on the Proxmox host over SCP, using SSH.NET with a user
 * name and password and with ComputerName as the host; no Proxmox API call is made.
 * ValidateParameters requires an existing local file ending in .deb plus SSH credentials. Execute
 * builds the remote path from the folder and the file name, uploads the file, and returns that
 * path in UPId.
 */
using System;
using System.IO;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using Renci.SshNet;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// Here UPId holds the remote path that was written, not an API task identifier, and Execute
    /// always sets IsSkipped to false.
    /// </summary>
    public class ProxmoxUploadToTmpActionResult : ManagementActionResult
    {
        /// <summary>
        /// Full remote path written to (e.g. /tmp/jq_amd64.deb)
        /// </summary>
        public string UPId { get; set; }
        /// <summary>
        /// True if the remote file already existed and upload was skipped
        /// </summary>
        public bool IsSkipped { get; set; }
    }

    /// <summary>
    /// Uploads a file (expected to be .deb) to Proxmox /tmp via SSH/SCP.
    /// No PVE API involvement.
    /// </summary>
    public class ProxmoxUploadToTmpAction : ManagementAction<ProxmoxUploadToTmpActionResult>
    {
        /// <summary>
        /// Local file path to upload (must be .deb)
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Remote target folder (defaults to /tmp)
        /// </summary>
        public string RemoteFolder { get; set; } = "/tmp";

        /// <summary>
        /// SSH username
        /// </summary>
        public string SshUser { get; set; }

        /// <summary>
        /// SSH password
        /// </summary>
        public string SshPassword { get; set; }

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.SourcePath))
                {
                    throw new ActionParameterException("Parameter: SourcePath");
                }

                // File.Exists is evaluated on the machine running the validation, so the file must
                // be reachable from there when Execute later opens it.
                if (!File.Exists(this.SourcePath))
                {
                    throw new ActionParameterException($"File not found: {this.SourcePath}");
                }

                // Only the extension is checked, case-insensitively, so a name such as PKG.DEB
                // passes.
                if (!this.SourcePath.EndsWith(".deb", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ActionParameterException("SourcePath must point to a .deb file");
                }

                if (string.IsNullOrWhiteSpace(this.SshUser))
                {
                    throw new ActionParameterException("Parameter: SshUser");
                }

                if (string.IsNullOrWhiteSpace(this.SshPassword))
                {
                    throw new ActionParameterException("Parameter: SshPassword");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override ProxmoxUploadToTmpActionResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxUploadToTmpActionResult();

            try
            {
                string fileName = Path.GetFileName(this.SourcePath);
                // A blank RemoteFolder falls back to /tmp, and surrounding spaces are trimmed from
                // any other value.
                string remoteFolder = string.IsNullOrWhiteSpace(this.RemoteFolder) ? "/tmp" : this.RemoteFolder.Trim();
                // Path.Combine joins with the local directory separator, and every backslash is
                // then turned into a slash. On Windows, /tmp and jq_amd64.deb first give
                // /tmp\jq_amd64.deb and then /tmp/jq_amd64.deb.
                string remotePath = Path.Combine(remoteFolder, fileName).Replace('\\', '/');

                try
                {
                    using (var scp = new ScpClient(ComputerName, SshUser,SshPassword))
                    {
                        // Connect must succeed before Upload; the using blocks dispose the client
                        // and the file stream even when either step throws.
                        scp.Connect();

                        using (var fs = File.OpenRead(this.SourcePath))
                        {
                            scp.Upload(fs, remotePath);
                        }

                        scp.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    DeploymentLog.Write(ex);
                    // Any connection or transfer error is rethrown with the host and remote path
                    // in the message and the original as inner exception; the outer catch then
                    // logs it a second time.
                    throw new Exception($"SCP upload failed to {this.ComputerName}:{remotePath} : {ex.Message}", ex);
                }

                result.UPId = remotePath;
                result.IsSkipped = false;
                result.State = ResultState.Succeeded;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
