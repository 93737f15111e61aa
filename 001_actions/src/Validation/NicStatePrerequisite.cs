/*
 * Reports the state of every physical network adapter on a remote machine and passes only if all
 * of them are healthy. Execute loads adapters, adapter configurations and the settings that link
 * them, then classifies each adapter in turn: disabled, media disconnected, not connected, or IP
 * disabled. Adapters that pass every check keep the default state, and the result is Ok when every
 * entry equals NicState.Ok.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Internal;
using EvveVex.SmartDeployment.Common;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// One entry per physical adapter, copied into the result so callers see which adapter failed
    /// and why.
    /// </summary>
    public class NicStateInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// Left at its default when the adapter passes every check below.
        /// </summary>
        public NicState State { get; set; }
    }

    /// <summary>
    /// Defines a result to a NIC state prerequisite.
    /// </summary>
    public class NicStateResult : RemotePrerequisiteResult
    {
        /// <summary>
        /// Gets or sets the state of the NICs.
        /// </summary>
        public NicStateInfo[] NicStateInfo { get; set; }
    }

    /// <summary>
    /// Defines a prerequisite that checks the state of NICs on the system.
    /// </summary>
    public class NicStatePrerequisite : RemotePrerequisite<NicStateResult>
    {
        public override NicStateResult Execute()
        {
            NicStateResult result = base.Execute() ?? new NicStateResult();

            try
            {
                // Despite the variable name, this filters only on PhysicalAdapter; disabled
                // adapters are kept and reported as Disabled.
                var allEnabledNetworkAdapters = InternalEntity.GetInstanceList<NetworkAdapter>(this.ComputerName, this.Credential).Where(a => a.PhysicalAdapter);
                // Both lists are materialized because the lookup in the loop enumerates them once
                // per adapter.
                var allNetworkAdapterConfigs = InternalEntity.GetInstanceList<NetworkAdapterConfiguration>(this.ComputerName, this.Credential).ToList();
                var iscsiAdapterSettingData = InternalEntity.GetInstanceList<NetworkAdapterSetting>(this.ComputerName, this.Credential).ToList();

                var nicStateInfo = new List<NicStateInfo>();

                foreach (var adapter in allEnabledNetworkAdapters)
                {
                    var nicInfo = new NicStateInfo() { Name = adapter.NetConnectionId, Description = adapter.Name, DeviceId = adapter.DeviceId };

                    if (!adapter.NetEnabled)
                    {
                        nicInfo.State = NicState.Disabled;

                        // NetConnectionStatus 7 refines Disabled into MediaDisconnected.
                        if(adapter.NetConnectionStatus == 7)
                            nicInfo.State = NicState.MediaDisconnected;
                    }
                    else if (adapter.NetConnectionStatus != 2)
                    {
                        nicInfo.State = NicState.NotConnected;
                    }
                    else
                    {
                        // The configuration is found through the setting association: the link
                        // whose Element is this adapter's path and whose Setting is the
                        // configuration's path.
                        var config = allNetworkAdapterConfigs.FirstOrDefault(c => iscsiAdapterSettingData.Any(s => s.Element.Equals(adapter.Path) && s.Setting.Equals(c.Path)));

                        // A missing link is treated like IP being off, so such an adapter fails.
                        if ((null == config) || !config.IpEnabled)
                        {
                            nicInfo.State = NicState.IpDisabled;
                        }
                    }

                    nicStateInfo.Add(nicInfo);
                }

                result.NicStateInfo = nicStateInfo.ToArray();

                // All returns true for an empty list, so a machine with no physical adapters is
                // Ok.
                if (nicStateInfo.All(i => i.State == NicState.Ok))
                    result.State = ResultState.Ok;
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
