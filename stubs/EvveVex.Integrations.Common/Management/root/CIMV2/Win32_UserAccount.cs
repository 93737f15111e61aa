// Stand-in for the typed WMI class root.CIMV2.Win32_UserAccount of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// A user account (WMI class Win32_UserAccount).
    /// </summary>
    public class Win32_UserAccount : WmiObject
    {
        /// <summary>Wraps a Win32_UserAccount object.</summary>
        public Win32_UserAccount(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>User name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Domain (the computer name for a local account).</summary>
        public string Domain
        {
            get { return Get<string>("Domain"); }
        }

        /// <summary>Security identifier.</summary>
        public string Sid
        {
            get { return Get<string>("SID"); }
        }

        /// <summary>True when the account is disabled.</summary>
        public bool Disabled
        {
            get { return Get<bool>("Disabled"); }
        }
    }
}
