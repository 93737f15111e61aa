// Stand-in for EvveVex.Integrations.Common.Management.UninstallProduct (maker's shared library):
// one entry of the Windows "Uninstall" registry key.
using System;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// A product installed on a host, as the Uninstall registry key lists it.
    /// </summary>
    public class UninstallProduct
    {
        /// <summary>
        /// Gets or sets the product code: the name of the product's Uninstall key (a braced GUID for MSI products).
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Gets or sets the MSI upgrade code (<see cref="Guid.Empty"/> when the product is not an MSI package).
        /// </summary>
        public Guid UpgradeCode { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the display version.
        /// </summary>
        public string DisplayVersion { get; set; }

        /// <summary>
        /// Gets or sets the installation folder.
        /// </summary>
        public string InstallLocation { get; set; }

        /// <summary>
        /// Returns the display version as a version (0.0 when it can't be read).
        /// </summary>
        public Version GetVersion()
        {
            Version version;
            return Version.TryParse(DisplayVersion, out version) ? version : new Version(0, 0);
        }
    }
}
