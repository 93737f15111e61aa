// Stand-in for EvveVex.Integrations.Common.Management.EvveVexManagementService (maker's shared library):
// the management service of a Windows host (WMI root\cimv2) over the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using System.ServiceProcess;
using EvveVex.Integrations.Common.Management.root.CIMV2;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Management of a Windows host.
    /// </summary>
    public interface IEvveVexManagementService : IHostService, IManagementService, IIscsiInitiatorService
    {
        /// <summary>Returns the Windows services matching a WQL condition.</summary>
        IEnumerable<Win32_Service> GetWinServices(string condition);

        /// <summary>Returns the services a service depends on.</summary>
        IEnumerable<Win32_Service> GetWinServiceDependencies(string name);

        /// <summary>Starts a Windows service.</summary>
        void StartWinService(string name);

        /// <summary>Stops a Windows service.</summary>
        void StopWinService(string name);

        /// <summary>Changes the settings of a Windows service.</summary>
        void ChangeWinService(string name, string[] dependencies = null);

        /// <summary>Waits until a Windows service reaches a state.</summary>
        bool WaitForWinServiceState(string name, ServiceControllerStatus state, TimeSpan timeout);
    }

    /// <summary>
    /// The iSCSI initiator of a host.
    /// </summary>
    public interface IIscsiInitiatorService
    {
        /// <summary>Gets the iSCSI node name (IQN) of the host's initiator.</summary>
        string iSCSINodeName { get; }

        /// <summary>Sets the iSCSI node name (IQN) of the host's initiator.</summary>
        void SetiSCSINodeName(string nodeName);
    }

    /// <summary>
    /// Management of a Windows host over WMI.
    /// </summary>
    public class EvveVexManagementService : HostService, IEvveVexManagementService
    {
        /// <summary>
        /// Connects to a host with the given account.
        /// </summary>
        /// <param name="server">Host name or address.</param>
        /// <param name="user">User name; null for the current account.</param>
        /// <param name="password">Password of <paramref name="user"/>.</param>
        public EvveVexManagementService(string server, string user, SecureString password)
            : base(server, user, password)
        {
        }

        /// <inheritdoc />
        public string iSCSINodeName
        {
            get
            {
                var initiator = GetIscsiInitiator();
                return initiator == null ? null : Convert.ToString(initiator["iSCSINodeName"]);
            }
        }

        /// <inheritdoc />
        public void SetiSCSINodeName(string nodeName)
        {
            var initiator = GetIscsiInitiator();
            if (initiator == null)
                throw new InvalidOperationException(string.Format("The iSCSI initiator service is not available on {0}.", Server));

            var inParams = initiator.GetMethodParameters("SetIScsiInitiatorNodeName");
            inParams["InitiatorNodeName"] = nodeName;
            var outParams = initiator.InvokeMethod("SetIScsiInitiatorNodeName", inParams, null);
            var code = outParams == null ? 0u : Convert.ToUInt32(outParams["ReturnValue"]);
            if (code != 0)
                throw new InvalidOperationException(string.Format("SetIScsiInitiatorNodeName failed with return value {0}.", code));
        }

        private ManagementObject GetIscsiInitiator()
        {
            using (var searcher = new ManagementObjectSearcher(GetScope(@"root\wmi"), new ObjectQuery("SELECT * FROM MSiSCSIInitiator_MethodClass")))
            {
                return searcher.Get().Cast<ManagementObject>().FirstOrDefault();
            }
        }
    }
}
