// Stand-in for the typed WMI class root.CIMV2.Win32_Service of EvveVex.Integrations.Common (maker's shared library).
using System;
using System.Management;
using System.ServiceProcess;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// A Windows service (WMI class Win32_Service).
    /// </summary>
    public class Win32_Service : WmiObject
    {
        /// <summary>
        /// Wraps a Win32_Service object.
        /// </summary>
        public Win32_Service(ManagementBaseObject wmiObject)
            : base(wmiObject)
        {
        }

        /// <summary>Service name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>True when the service has been started.</summary>
        public bool Started
        {
            get { return Get<bool>("Started"); }
        }

        /// <summary>Current state of the service.</summary>
        public ServiceControllerStatus State
        {
            get { return ToStatus(Get<string>("State")); }
        }

        /// <summary>True while the service is starting, stopping, pausing or continuing.</summary>
        public bool InPendingSate
        {
            get
            {
                var state = State;
                return state == ServiceControllerStatus.StartPending || state == ServiceControllerStatus.StopPending
                    || state == ServiceControllerStatus.PausePending || state == ServiceControllerStatus.ContinuePending;
            }
        }

        /// <summary>Start mode of the service.</summary>
        public ServiceStartMode StartMode
        {
            get
            {
                switch (Get<string>("StartMode"))
                {
                    case "Boot": return ServiceStartMode.Boot;
                    case "System": return ServiceStartMode.System;
                    case "Auto": return ServiceStartMode.Automatic;
                    case "Manual": return ServiceStartMode.Manual;
                    default: return ServiceStartMode.Disabled;
                }
            }
        }

        /// <summary>
        /// Maps a WMI service state ("Running", "Start Pending" …) to a <see cref="ServiceControllerStatus"/>.
        /// </summary>
        public static ServiceControllerStatus ToStatus(string state)
        {
            ServiceControllerStatus status;
            if (Enum.TryParse((state ?? string.Empty).Replace(" ", string.Empty), true, out status))
                return status;
            throw new ArgumentException(string.Format("Unknown service state '{0}'.", state), "state");
        }
    }
}
