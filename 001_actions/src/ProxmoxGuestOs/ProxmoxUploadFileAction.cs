/*
 * Uploads a local file to a storage on a Proxmox node through the cluster client's API, and can
 * skip the upload when a file of the same name is already there. Execute first lists the
 * destination storage's content. A matching entry either ends the action early as skipped or is
 * deleted, and the file is then uploaded under a fifteen-minute cancellation token.
 * ValidateParameters checks only that the three string parameters are not blank.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// UPId holds the Value of the first data entry in the upload reply. IsSkipped is true only
    /// when Execute returned early because the name was already present and SkipIfExists was set.
    /// </summary>
    public class ProxmoxUploadFileActionResult : ManagementActionResult
    {
        /// <summary>
        /// The upload identifier returned by the API
        /// </summary>
        public string UPId { get; set; }
        /// <summary>
        /// True if skipped because file already existed at destination
        /// </summary>
        public bool IsSkipped { get; set; }
    }

    public class ProxmoxUploadFileAction : ManagementAction<ProxmoxUploadFileActionResult>
    {
        /// <summary>
        /// Path to the local file on the machine running the action
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Destination ISO storage on the PVE node (e.g., 'local')
        /// </summary>
        public string DestinationStorage { get; set; }

        /// <summary>
        /// Content type to upload. For ISO use "iso".
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// If true and an ISO with the same filename exists on destination, the upload is skipped
        /// </summary>
        public bool SkipIfExists { get; set; }

        /// <summary>
        /// SourcePath is checked only for being non-blank; whether the local file exists is not
        /// checked here.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.SourcePath))
                {
                    throw new ActionParameterException("Parameter: SourcePath");
                }

                if (string.IsNullOrWhiteSpace(this.DestinationStorage))
                {
                    throw new ActionParameterException("Parameter: DestinationStorage");
                }

                if (string.IsNullOrWhiteSpace(this.Content))
                {
                    throw new ActionParameterException("Parameter: Content");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override ProxmoxUploadFileActionResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxUploadFileActionResult();

            try
            {
                var client = ProxmoxGuestOs_Common.ProxmoxClusterClient.GetClient();

                // Optional idempotency: check if the same file name already exists on dest storage + content
                var list = client.Storage.ListStorageContent(ComputerName, DestinationStorage);
                list.Wait();
                if (!list.Result.IsSuccess)
                {
                    throw new Exception($"List storage content on {DestinationStorage} on {ComputerName}: {list.Result.ReasonPhrase}");
                }

                // Every entry of the listing is tested whatever its content type, because Content
                // is not part of the match.
                foreach (var data in list.Result.ResponseContent.data)
                {
                    var volid = data.GetString("volid");                    
                    // A match means the volume id ends with a slash and the source file name,
                    // ignoring case. For SourcePath C:\isos\Win.iso the suffix is /Win.iso, which
                    // matches a volid of local:iso/win.iso.
                    if (volid != null && volid.EndsWith($"/{System.IO.Path.GetFileName(this.SourcePath)}", StringComparison.OrdinalIgnoreCase))
                    {
                        // With SkipIfExists set, the action returns at once as succeeded and
                        // skipped, so nothing is deleted or uploaded.
                        if (this.SkipIfExists)
                        {
                            result.IsSkipped = true;
                            result.State = ResultState.Succeeded;
                            return result;
                        }
                        else
                        {
                            // Delete the existing file if not skipping
                            var delete = client.Storage.DeleteStorageContent(ComputerName, DestinationStorage, volid);
                            delete.Wait();
                            if (!delete.Result.IsSuccess)
                            {
                                throw new Exception($"Delete storage content {volid} on {DestinationStorage} on {ComputerName}: {delete.Result.ReasonPhrase}");
                            }
                        }
                    }
                }

                // The token source cancels after fifteen minutes. It is handed both to the upload
                // call and to Wait, so Wait stops blocking with OperationCanceledException when
                // the time runs out.
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(15)))
                {
                    try
                    {
                        var t = client.Storage.UploadToStorage(ComputerName, DestinationStorage, Content, this.SourcePath, token: cts.Token);
                        t.Wait(cts.Token);
                        if (t.Result.IsSuccess)
                        {
                            result.UPId = t.Result.ResponseContent.data.FirstOrDefault()?.GetString("Value");
                        }
                        else
                        {
                            throw new Exception($"Upload file({this.SourcePath}) on {ComputerName} {DestinationStorage}: {t.Result.ReasonPhrase}");
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        DeploymentLog.Write(ex);
                        // The cancellation is logged and replaced by a generic timeout exception,
                        // which the outer catch logs again and rethrows.
                        throw new Exception("The operation has timed out");
                    }
                }              
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Reached only after an upload, so the skip flag is cleared here.
            result.IsSkipped = false;
            result.State = ResultState.Succeeded;
            return result;
        }
    }
}
