/*
 * Reads a Proxmox VM's configuration and extracts the MAC address of each network interface into a
 * dictionary keyed by the interface's config key. ValidateParameters only requires the VM id.
 * Execute fetches the config, takes the first data entry, scans the keys that start with "net" and
 * records one address per interface. A failed request or an empty reply throws, and the result is
 * marked successful only after the scan finishes.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// MacAddressDict stays null unless the config reply contains data. It is empty when no net key
    /// carries a usable value.
    /// </summary>
    public class ProxmoxQueryMacAddressResult : ManagementActionResult
    {
        /// <summary>
        /// Gets or sets the MacAddress
        /// </summary>
        public Dictionary<string,string> MacAddressDict { get; set; }
    }

    public class ProxmoxQueryMacAddress : ManagementAction<ProxmoxQueryMacAddressResult>
    {
        /// <summary>
        /// Gets or sets the VirtualMachineId.
        /// </summary>
        public string VirtualMachineId { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        public override ProxmoxQueryMacAddressResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxQueryMacAddressResult();
            try
            {
                var response = ProxmoxClusterClient.GetClient().Vms.GetVmConfig(ComputerName, VirtualMachineId);
                response.Wait();
                if (response.Result.IsSuccess)
                {
                    var vmconfigResponse = response.Result.ResponseContent.data?.FirstOrDefault();
                    if(vmconfigResponse != null)
                    {
                        result.MacAddressDict = new Dictionary<string, string>();
                        foreach (var key in vmconfigResponse.Keys)
                        {
                            // The prefix test is literal, so any config key beginning with net
                            // (net0, net1 and so on) is considered.
                            if (key.StartsWith("net"))
                            {
                                var value = vmconfigResponse[key];
                                if (value != null && value is string)
                                {
                                    // Splitting on both '=' and ',' puts the value after the first
                                    // '=' at index 1. For example,
                                    // "virtio=12:34:56:78:9A:BC,bridge=vmbr0" yields index 1 =
                                    // "12:34:56:78:9A:BC". Values with no separator give a single
                                    // element and are skipped.
                                    var arrayForMac = ((string)value).Split('=', ',');
                                    if (arrayForMac.Length >= 2)
                                    {
                                        var macValue = arrayForMac[1];
                                        var regex = new Regex("([0-9a-fA-F]{2}:){5}[0-9a-fA-F]{2}");
                                        var matches = regex.Matches(macValue);
                                        // When the six-pair pattern matches, the colon form is
                                        // rewritten with hyphens (12-34-56-78-9A-BC). Otherwise
                                        // the raw index-1 text is stored unchanged.
                                        if (matches.Count > 0)
                                        {
                                            macValue = matches[0].Value.Replace(':', '-');
                                        }
                                        result.MacAddressDict.Add(key, macValue);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A success reply with no data entry is treated as an error rather than as
                        // an empty result.
                        throw new Exception(string.Format("ProxmoxQueryMacAddress : Bad response"));
                    }
                }
                else
                {
                    throw new Exception(string.Format("ProxmoxQueryMacAddress: "+response.Result.ReasonPhrase));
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
