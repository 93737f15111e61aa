/*
 * Checks, as a remote prerequisite, that a named Proxmox storage exists on the node named by
 * ComputerName and reports its free space. ValidateParameters requires both the storage name in
 * Disk and a storage type. Execute lists the node's storages with that type passed along, turns
 * each entry into a ProxmoxStorage with its name and available amount, and then picks the one
 * whose name equals Disk. The match's name and free space are copied into StorageFreeSpaceResult,
 * and a failed listing or a missing storage throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using ProxmoxVE;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// Provides a proxy for the StorageFreeSpaceResult class.
    /// </summary>
    public class StorageFreeSpaceResult : RemotePrerequisiteResult
    {
        /// <summary>
        /// Gets or sets the actual system drive.
        /// </summary>
        public string ActualDisk
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the actual system drive free space.
        /// </summary>
        public decimal ActualFreeSpace
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Proxy for PveStoragePrerequisite
    /// </summary>
    public class ProxmoxStoragesPrerequisite : RemotePrerequisite<StorageFreeSpaceResult>
    {
        /// <summary>
        /// Gets or sets the value of the "Disk" property.
        /// </summary>
        public string Disk { get; set; }
        /// <summary>
        /// Gets or sets the value of the "StorageType" property.
        /// </summary>
        public string StorageType { get; set; }
        /// <summary>
        /// See <see cref="EvveVex.SmartDeployment.Common.Entity.Action.ValidateParameters"/>
        /// </summary>
        /// <returns>True if the action can be executed, False otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Disk))
                {
                    throw new ActionParameterException("Parameter: Disk");
                }

                if (string.IsNullOrWhiteSpace(StorageType))
                {
                    throw new ActionParameterException("Parameter: StorageType");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
        /// <summary>
        /// See <see cref="EvveVex.SmartDeployment.Common.Entity.Action.Execute"/>
        /// </summary>
        /// <returns>Execute result.</returns>
        public override StorageFreeSpaceResult Execute()
        {
            var result = base.Execute() ?? new StorageFreeSpaceResult();

            try
            {
                // The listing is requested for the node in ComputerName with StorageType passed
                // along; Wait blocks until the reply arrives and rethrows a faulted call.
                var t = ProxmoxGuestOs_Common.ProxmoxClusterClient.GetClient().Storage.ListStorages(ComputerName, StorageType);
                t.Wait();
                if (t.Result.IsSuccess)
                {
                    List<ProxmoxStorage> storages = new List<ProxmoxStorage>();

                    foreach (DynamicDictionary d in t.Result.ResponseContent.data)
                    {
                        // TryParse leaves avail at 0 when the avail field cannot be parsed as a
                        // whole number, so such a storage reports zero free space instead of
                        // failing. For example, 53687091200 parses to that long, while abc gives
                        // 0.
                        long avail = 0;
                        long.TryParse(d.GetString("avail"), out avail);

                        ProxmoxStorage storage = new ProxmoxStorage()
                        {
                            Name = d.GetString("storage"),
                            Available = avail,
                        };

                        storages.Add(storage);
                    }

                    // Names are compared with ordinal string equality, so case must match exactly;
                    // if several entries share the name, the first in listing order wins.
                    var actual = storages.FirstOrDefault(x => x.Name == Disk);
                    if (actual == null)
                    {
                        throw new Exception(string.Format("Storage '{0}' was not found on '{1}'.", Disk, ComputerName));
                    }
                                                          
                    result.ActualDisk = actual.Name;
                    // The long value widens implicitly to decimal without loss.
                    result.ActualFreeSpace = actual.Available;
                }
                else
                {
                    // The message is built from the ListStorageFailure resource, with the reason
                    // phrase as argument 0 and the node name as argument 1.
                    throw new Exception(string.Format(Properties.Resources.ListStorageFailure, t.Result.ReasonPhrase, ComputerName));
                }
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
