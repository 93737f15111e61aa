// Stand-in for EvveVex.Integrations.Common.Management.HostService (maker's shared library):
// host facts read over WMI (root\cimv2, StdRegProv) with the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Facts of a Windows host.
    /// </summary>
    public interface IHostService : IDisposable
    {
        /// <summary>
        /// Lists the products of the host's Uninstall registry keys (64-bit and 32-bit views).
        /// </summary>
        IEnumerable<UninstallProduct> GetUninstallProducts();

        /// <summary>
        /// Finds an installed MSI product by its upgrade code, or null.
        /// </summary>
        UninstallProduct FindUninstallProduct(Guid upgradeCode);

        /// <summary>
        /// Finds an installed product by the name of its Uninstall key (e.g. an InstallShield product code), or null.
        /// </summary>
        UninstallProduct FindUninstallNonMsiProduct(string productCode);
    }

    /// <summary>
    /// Facts of a Windows host, read over WMI.
    /// </summary>
    public class HostService : ManagementService, IHostService
    {
        private const uint HKeyLocalMachine = 0x80000002;
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UninstallKey32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UpgradeCodesKey = @"SOFTWARE\Classes\Installer\UpgradeCodes";

        /// <summary>
        /// Connects to the local host.
        /// </summary>
        public HostService()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Connects to a host with the given account.
        /// </summary>
        public HostService(string server, string user, SecureString password)
            : base(server, user, password, @"root\cimv2")
        {
        }

        #region :: Uninstall products ::

        /// <inheritdoc />
        public IEnumerable<UninstallProduct> GetUninstallProducts()
        {
            var registry = GetClass("StdRegProv");
            var upgradeCodes = GetUpgradeCodes(registry);
            var products = new List<UninstallProduct>();

            foreach (var root in new[] { UninstallKey, UninstallKey32 })
            {
                foreach (var code in EnumKey(registry, root))
                {
                    var key = root + "\\" + code;
                    var name = GetString(registry, key, "DisplayName");
                    if (string.IsNullOrEmpty(name))
                        continue;

                    Guid upgradeCode;
                    upgradeCodes.TryGetValue(code, out upgradeCode);
                    products.Add(new UninstallProduct
                    {
                        ProductCode = code,
                        UpgradeCode = upgradeCode,
                        DisplayName = name,
                        DisplayVersion = GetString(registry, key, "DisplayVersion"),
                        InstallLocation = GetString(registry, key, "InstallLocation")
                    });
                }
            }
            return products;
        }

        /// <inheritdoc />
        public UninstallProduct FindUninstallProduct(Guid upgradeCode)
        {
            return GetUninstallProducts().FirstOrDefault(p => p.UpgradeCode == upgradeCode);
        }

        /// <inheritdoc />
        public UninstallProduct FindUninstallNonMsiProduct(string productCode)
        {
            return GetUninstallProducts().FirstOrDefault(p => string.Equals(p.ProductCode, productCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Maps each installed product code ({GUID}) to its upgrade code, from the Installer's packed GUID keys.
        /// </summary>
        private static Dictionary<string, Guid> GetUpgradeCodes(ManagementClass registry)
        {
            var map = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (var packedUpgrade in EnumKey(registry, UpgradeCodesKey))
            {
                var upgradeCode = UnpackGuid(packedUpgrade);
                if (upgradeCode == Guid.Empty)
                    continue;
                foreach (var packedProduct in EnumValues(registry, UpgradeCodesKey + "\\" + packedUpgrade))
                {
                    var productCode = UnpackGuid(packedProduct);
                    if (productCode != Guid.Empty)
                        map[productCode.ToString("B").ToUpperInvariant()] = upgradeCode;
                }
            }
            return map;
        }

        /// <summary>
        /// Turns a Windows Installer packed GUID (32 hex digits, groups reversed) into a GUID; Guid.Empty if it is not one.
        /// </summary>
        public static Guid UnpackGuid(string packed)
        {
            if (packed == null || packed.Length != 32)
                return Guid.Empty;

            var text = Reverse(packed.Substring(0, 8)) + Reverse(packed.Substring(8, 4)) + Reverse(packed.Substring(12, 4));
            for (var i = 16; i < 32; i += 2)
                text += packed[i + 1].ToString() + packed[i];

            Guid guid;
            return Guid.TryParseExact(text, "N", out guid) ? guid : Guid.Empty;
        }

        private static string Reverse(string value)
        {
            var chars = value.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        #endregion

        #region :: StdRegProv ::

        private static string[] EnumKey(ManagementClass registry, string key)
        {
            var result = Invoke(registry, "EnumKey", key, null);
            return result == null ? new string[0] : (result["sNames"] as string[] ?? new string[0]);
        }

        private static string[] EnumValues(ManagementClass registry, string key)
        {
            var result = Invoke(registry, "EnumValues", key, null);
            return result == null ? new string[0] : (result["sNames"] as string[] ?? new string[0]);
        }

        private static string GetString(ManagementClass registry, string key, string value)
        {
            var result = Invoke(registry, "GetStringValue", key, value);
            if (result == null)
                return null;
            var text = result["sValue"] as string;
            return text ?? GetExpandedString(registry, key, value);
        }

        private static string GetExpandedString(ManagementClass registry, string key, string value)
        {
            var result = Invoke(registry, "GetExpandedStringValue", key, value);
            return result == null ? null : result["sValue"] as string;
        }

        /// <summary>
        /// Calls a StdRegProv method on HKLM; null when the method reports an error (e.g. the key does not exist).
        /// </summary>
        private static ManagementBaseObject Invoke(ManagementClass registry, string method, string key, string value)
        {
            var inParams = registry.GetMethodParameters(method);
            inParams["hDefKey"] = HKeyLocalMachine;
            inParams["sSubKeyName"] = key;
            if (value != null)
                inParams["sValueName"] = value;

            var outParams = registry.InvokeMethod(method, inParams, null);
            return outParams != null && Convert.ToUInt32(outParams["ReturnValue"]) == 0 ? outParams : null;
        }

        #endregion
    }
}
