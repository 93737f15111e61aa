// Stand-in for the typed WMI class root.CIMV2.Win32_Process of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// A process (WMI class Win32_Process).
    /// </summary>
    public class Win32_Process : WmiObject
    {
        /// <summary>Wraps a Win32_Process object.</summary>
        public Win32_Process(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Executable name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Process id.</summary>
        public uint ProcessId
        {
            get { return Get<uint>("ProcessId"); }
        }

        /// <summary>Full path of the executable.</summary>
        public string ExecutablePath
        {
            get { return Get<string>("ExecutablePath"); }
        }
    }
}
