/*
 * Deletes one file from a Proxmox storage by building a volume identifier from the storage name,
 * content type and file name, then issuing a single delete request. ValidateParameters requires
 * all three inputs. Execute normalises the content type and picks the identifier format. It calls
 * the node only when a format matched, and marks the result successful whenever no exception
 * escapes.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    public class ProxmoxDeleteStorageContentActionResult : ManagementActionResult
    {
    }

    public class ProxmoxDeleteStorageContentAction : ManagementAction<ProxmoxDeleteStorageContentActionResult>
    {
        public string FileName { get; set; }

        public string DestinationStorage { get; set; }

        public string Content { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(FileName))
                {
                    throw new ActionParameterException("Parameter: FileName");
                }
                if (string.IsNullOrWhiteSpace(DestinationStorage))
                {
                    throw new ActionParameterException("Parameter: DestinationStorage");
                }

                if (string.IsNullOrWhiteSpace(Content))
                {
                    throw new ActionParameterException("Parameter: Content");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        public override ProxmoxDeleteStorageContentActionResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxDeleteStorageContentActionResult();
            try
            {
                var client = ProxmoxClusterClient.GetClient();
                // Lowercasing writes back to the Content property, so matching is case-insensitive
                // and the instance keeps the lowered value afterwards.
                Content = Content.ToLower();
                string file = string.Empty;
                // Images and container roots are addressed without a subfolder. For example,
                // storage local-lvm and file vm-100-disk-0 give local-lvm:vm-100-disk-0.
                if(Content == "images" || Content == "rootdir")
                {
                    file = string.Concat(DestinationStorage, ":", FileName);
                }
                else if(Content == "iso" || Content == "backup" || Content == "snippets" || Content == "vztmpl")
                {
                    // The other known types include the content type as a folder. For example,
                    // storage local, type iso and file a.iso give local:iso/a.iso.
                    file = DestinationStorage + ":" + Content + "/" + FileName;
                }                
                // Any other content type leaves file empty, so no request is sent and the action
                // still reports success.
                if (!string.IsNullOrEmpty(file))
                {
                    var response = client.Storage.DeleteStorageContent(ComputerName, DestinationStorage, file);
                    response.Wait();
                    if (!response.Result.IsSuccess)
                    {
                        throw new Exception("Delete storage content " + file + " on " + DestinationStorage + " on " + ComputerName + ": " + response.Result.ReasonPhrase);
                    }
                }               
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
