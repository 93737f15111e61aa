/*
 * Compares a network adapter's live IP settings on a remote machine with an expected iSCSIPort.
 * ValidateParameters requires HostPort plus either its DeviceId or its MacAddress, depending on
 * __IdentifyByMAC. Execute finds the adapter by that key, reads its IP configuration from the
 * active policy store, converts both into a port through NicInstallAction.ConvertToPort, and
 * compares either the __RegIPv4Config or the Config view, chosen by __RegIpv4Comparison. A missing
 * adapter leaves the state from the base result.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common.Logging;

using EvveVex.Integrations.Common.Net;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.SmartDeployment.Actions.Installation;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the NIC result.
    /// </summary>
    public class NicResult : RemotePrerequisiteResult
    {
        /// <summary>
        /// Set from the live adapter whenever one is found, even if the check fails.
        /// </summary>
        public iSCSIPort ActualHostPort { get; set; }
    }

    /// <summary>
    /// Defines the NIC prerequisite.
    /// </summary>
    public class NicPrerequisite : RemotePrerequisite<NicResult>
    {
        public NicPrerequisite() : base()
        {
            // The registry IPv4 view is compared unless a caller turns this off.
            this.__RegIpv4Comparison = true;
        }

        /// <summary>
        /// Gets or sets the host port.
        /// </summary>
        public iSCSIPort HostPort { get; set; }

        /// <summary>
        /// True selects the adapter by MacAddress, false by DeviceId; ValidateParameters checks
        /// only the field in use.
        /// </summary>
        public bool __IdentifyByMAC { get; set; }

        public bool __RegIpv4Comparison { get; set; }

        public override bool ValidateParameters()
        {
            bool rtnValid = base.ValidateParameters();

            try
            {
                if (this.HostPort == null)
                {
                    throw new ActionParameterException(@"Parameter: HostPort");
                }

                if (((!__IdentifyByMAC) && string.IsNullOrWhiteSpace(this.HostPort.DeviceId)))
                {
                    throw new ActionParameterException(@"Parameter: DeviceId");
                }

                if ((__IdentifyByMAC && string.IsNullOrWhiteSpace(this.HostPort.MacAddress)))
                {
                    throw new ActionParameterException(@"Parameter: MacAddress");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return rtnValid;
        }

        public override NicResult Execute()
        {
            NicResult result = base.Execute() ?? new NicResult();

            try
            {
                IEvveVexManagementService service = ManagementProxy.Connect(this.ComputerName, this.Credential);

                string filter;
                if (__IdentifyByMAC)
                {
                    // The MAC is first reduced with ToSimpleString and then re-rendered with ':'
                    // as separator, so input written in other styles can still match
                    // Win32_NetworkAdapter.MACAddress.
                    filter = ("MACAddress='" + MacAddress.ToFormattedString(MacAddress.ToSimpleString(this.HostPort.MacAddress), ':') + "'");
                }
                else
                {
                    // Backslashes and quotes are escaped so device IDs holding backslashes form a
                    // valid WQL literal.
                    filter = "DeviceId='" + this.HostPort.DeviceId.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                }

                // Only the first matching adapter is examined.
                Win32_NetworkAdapter adapter = service.GetInstances<Win32_NetworkAdapter>(filter)
                    .FirstOrDefault();

                if (adapter != null)
                {

                    // The active store reflects the settings in effect now rather than the
                    // persistent ones.
                    NetIpConfiguration netIpConfig = service.GetNetIpConfiguration(adapter.InterfaceIndex, NetPolicyStore.ActiveStore);

                    var hostport = NicInstallAction.ConvertToPort(adapter, netIpConfig);

                    result.ActualHostPort = hostport;

                    var actualCfg = __RegIpv4Comparison ? hostport.__RegIPv4Config : hostport.Config;
                    var expectedCfg = __RegIpv4Comparison ? this.HostPort.__RegIPv4Config : this.HostPort.Config;

                    // For a static actual configuration, address, subnet, gateway and DNS are each
                    // compared as ordered sequences; the same DNS servers listed in another order
                    // count as different. The expected DHCP flag is not checked on this path.
                    if (!actualCfg.DhcpEnabled)
                    {
                        var current = new[] { actualCfg.IpAddress, actualCfg.IpSubnet, actualCfg.DefaultGateway, actualCfg.DnsServer };
                        var given = new[] { expectedCfg.IpAddress, expectedCfg.IpSubnet, expectedCfg.DefaultGateway, expectedCfg.DnsServer };

                        bool isSame = true;
                        for (int i = 0; i < current.Length; i++)
                        {
                            // One mismatched field makes isSame false for all later iterations.
                            isSame = isSame && current[i].SequenceEqual(given[i]);
                        }

                        if (isSame)
                            result.State = ResultState.Ok;
                    }
                    else if (expectedCfg.DhcpEnabled)
                    {
                        result.State = ResultState.Ok;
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
    }
}
