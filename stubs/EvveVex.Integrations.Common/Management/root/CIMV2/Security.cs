// Stand-in for the security classes of root.CIMV2 of EvveVex.Integrations.Common (maker's shared library): the typed
// WMI classes Win32_SecurityDescriptor, Win32_ACE and Win32_Trustee.
using System.Linq;
using System.Management;
using System.Security.AccessControl;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// A security descriptor (WMI class Win32_SecurityDescriptor).
    /// </summary>
    public class Win32_SecurityDescriptor : WmiObject
    {
        /// <summary>Wraps a Win32_SecurityDescriptor object.</summary>
        public Win32_SecurityDescriptor(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>The access control entries of the discretionary ACL.</summary>
        public Win32_ACE[] DACL
        {
            get
            {
                var aces = Get<ManagementBaseObject[]>("DACL") ?? new ManagementBaseObject[0];
                return aces.Select(a => new Win32_ACE(a)).ToArray();
            }
            set { Set("DACL", value == null ? null : value.Select(a => a.ManagementObject).ToArray()); }
        }
    }

    /// <summary>
    /// An access control entry (WMI class Win32_ACE).
    /// </summary>
    public class Win32_ACE : WmiObject
    {
        /// <summary>Wraps a Win32_ACE object.</summary>
        public Win32_ACE(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Rights granted or denied.</summary>
        public uint AccessMask
        {
            get { return Get<uint>("AccessMask"); }
            set { Set("AccessMask", value); }
        }

        /// <summary>Inheritance flags.</summary>
        public AceFlags AceFlags
        {
            get { return (AceFlags)Get<uint>("AceFlags"); }
            set { Set("AceFlags", (uint)value); }
        }

        /// <summary>Allow, deny or audit.</summary>
        public AceType AceType
        {
            get { return (AceType)Get<uint>("AceType"); }
            set { Set("AceType", (uint)value); }
        }

        /// <summary>The account the entry is for.</summary>
        public Win32_Trustee Trustee
        {
            get
            {
                var trustee = Get<ManagementBaseObject>("Trustee");
                return trustee == null ? null : new Win32_Trustee(trustee);
            }
            set { Set("Trustee", value == null ? null : value.ManagementObject); }
        }

        /// <summary>True when the entry is inherited from a parent.</summary>
        public bool IsInherited
        {
            get { return (AceFlags & AceFlags.Inherited) != 0; }
        }
    }

    /// <summary>
    /// An account in an access control entry (WMI class Win32_Trustee).
    /// </summary>
    public class Win32_Trustee : WmiObject
    {
        /// <summary>Wraps a Win32_Trustee object.</summary>
        public Win32_Trustee(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Binary security identifier.</summary>
        public byte[] SID
        {
            get { return Get<byte[]>("SID"); }
            set { Set("SID", value); }
        }

        /// <summary>Account name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }
    }
}
