// Stand-in for the typed WMI class root.Microsoft.Windows.ServerManager.MSFT_ServerManagerServerComponent of
// EvveVex.Integrations.Common (maker's shared library).
using System.Management;
using EvveVex.Integrations.Common.Core;

namespace EvveVex.Integrations.Common.Management.root.Microsoft.Windows.ServerManager
{
    /// <summary>
    /// Install state of a server component (MSFT_ServerManagerServerComponent.InstallState).
    /// </summary>
    public enum InstallState
    {
        /// <summary>Installed.</summary>
        Installed = 1
    }

    /// <summary>
    /// A role or feature of a Windows Server host (WMI class MSFT_ServerManagerServerComponent).
    /// </summary>
    public class MSFT_ServerManagerServerComponent : WmiObject
    {
        /// <summary>Wraps an MSFT_ServerManagerServerComponent object.</summary>
        public MSFT_ServerManagerServerComponent(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Server Manager name of the component, e.g. Multipath-IO.</summary>
        public string Name
        {
            get { return Get<string>("UniqueName"); }
        }

        /// <summary>Install state.</summary>
        public InstallState InstallState
        {
            get { return (InstallState)Get<uint>("InstallState"); }
        }

        /// <summary>The component, by its name.</summary>
        public ServerComponent Component
        {
            get { return Name.GetValueByDescription<ServerComponent>(); }
        }
    }
}
