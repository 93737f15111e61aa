// Stand-in for the product classes of EvveVex.Integrations.Common.Management (maker's shared library): the maker's
// products installed on a host, read from their registry keys HKLM\SOFTWARE\Evvevex\<product> (the layout the
// storage server prerequisites of the action library read: InstallPath, ProductVersion, ProductBuild …).
using System;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// A product of the maker installed on a host.
    /// </summary>
    public abstract class EvveVexProduct
    {
        /// <summary>
        /// Gets the name of the product's key under HKLM\SOFTWARE\Evvevex (the class name).
        /// </summary>
        public virtual string RegistryKeyName
        {
            get { return GetType().Name; }
        }

        /// <summary>Installation folder.</summary>
        public string InstallPath { get; set; }

        /// <summary>Product name.</summary>
        public string ProductName { get; set; }

        /// <summary>Product type.</summary>
        public string ProductType { get; set; }

        /// <summary>Product version.</summary>
        public Version ProductVersion { get; set; }

        /// <summary>Build number.</summary>
        public Version ProductBuild { get; set; }
    }

    /// <summary>The storage server (its key points at the installed product's key through BaseProductKey).</summary>
    public class Executive : EvveVexProduct { }

    /// <summary>The storage server product SANsymphony.</summary>
    public class SANsymphony : EvveVexProduct { }

    /// <summary>The storage server product MaxParallel.</summary>
    public class MaxParallel : EvveVexProduct { }

    /// <summary>The integration kit.</summary>
    public class IntegrationKit : EvveVexProduct { }

    /// <summary>The storage management provider (SMP).</summary>
    public class StorageManagementProvider : EvveVexProduct
    {
        /// <summary>Path of the provider's configuration file.</summary>
        public string ConfigPath { get; set; }
    }
}
