// Stand-in for EvveVex.Integrations.Common.Management.HostService (maker's shared library):
// host facts read over WMI (root\cimv2, StdRegProv) with the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using EvveVex.Integrations.Common.Management.root.CIMV2;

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

        /// <summary>Gets the host's fully qualified DNS name.</summary>
        string FullyQualifiedName { get; }

        /// <summary>Gets the operating system version.</summary>
        Version Version { get; }

        /// <summary>Gets the service pack version (major.minor).</summary>
        Version ServicePackVersion { get; }

        /// <summary>Gets the operating system SKU.</summary>
        long OperatingSystemSku { get; }

        /// <summary>Gets whether the operating system is a server edition.</summary>
        bool IsServer { get; }

        /// <summary>Gets whether the operating system is 64-bit.</summary>
        bool Is64Bit { get; }

        /// <summary>Gets the system drive, e.g. C:.</summary>
        string SystemDrive { get; }

        /// <summary>Gets the Windows folder.</summary>
        string WindowsDirectory { get; }

        /// <summary>Gets the host's local date and time (CIM datetime).</summary>
        string LocalDateTime { get; }

        /// <summary>Returns a Windows service by name.</summary>
        /// <exception cref="InvalidOperationException">The service does not exist.</exception>
        Win32_Service GetWinService(string name);

        /// <summary>Changes the start mode of a Windows service.</summary>
        void ChangeWinServiceStartMode(string name, ServiceStartMode startMode);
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

        #region :: Host facts ::

        /// <inheritdoc />
        public string FullyQualifiedName
        {
            get
            {
                var system = Single("SELECT DNSHostName, Domain, PartOfDomain FROM Win32_ComputerSystem");
                var host = Convert.ToString(system["DNSHostName"]);
                return Convert.ToBoolean(system["PartOfDomain"]) ? host + "." + system["Domain"] : host;
            }
        }

        /// <inheritdoc />
        public Version Version
        {
            get { return new Version(Convert.ToString(OperatingSystem("Version"))); }
        }

        /// <inheritdoc />
        public Version ServicePackVersion
        {
            get
            {
                var os = Single("SELECT ServicePackMajorVersion, ServicePackMinorVersion FROM Win32_OperatingSystem");
                return new Version(Convert.ToInt32(os["ServicePackMajorVersion"]), Convert.ToInt32(os["ServicePackMinorVersion"]));
            }
        }

        /// <inheritdoc />
        public long OperatingSystemSku
        {
            get { return Convert.ToInt64(OperatingSystem("OperatingSystemSKU")); }
        }

        /// <inheritdoc />
        public bool IsServer
        {
            // ProductType 1 is a workstation, 2 a domain controller, 3 a server
            get { return Convert.ToUInt32(OperatingSystem("ProductType")) != 1; }
        }

        /// <inheritdoc />
        public bool Is64Bit
        {
            get { return Convert.ToString(OperatingSystem("OSArchitecture")).Contains("64"); }
        }

        /// <inheritdoc />
        public string SystemDrive
        {
            get { return Convert.ToString(OperatingSystem("SystemDrive")); }
        }

        /// <inheritdoc />
        public string WindowsDirectory
        {
            get { return Convert.ToString(OperatingSystem("WindowsDirectory")); }
        }

        /// <inheritdoc />
        public string LocalDateTime
        {
            get { return Convert.ToString(OperatingSystem("LocalDateTime")); }
        }

        private object OperatingSystem(string property)
        {
            return Single("SELECT " + property + " FROM Win32_OperatingSystem")[property];
        }

        /// <summary>
        /// Returns the one object a query gives.
        /// </summary>
        protected ManagementBaseObject Single(string wql)
        {
            var result = Query(wql).Cast<ManagementBaseObject>().FirstOrDefault();
            if (result == null)
                throw new InvalidOperationException(string.Format("'{0}' returned nothing on {1}.", wql, Server));
            return result;
        }

        #endregion

        #region :: Windows services ::

        /// <inheritdoc />
        public Win32_Service GetWinService(string name)
        {
            var service = GetWinServices(string.Format("Name='{0}'", EscapeParam(name))).FirstOrDefault();
            if (service == null)
                throw new InvalidOperationException(string.Format("Service '{0}' cannot be found on {1}.", name, Server));
            return service;
        }

        /// <summary>
        /// Returns the Windows services matching a WQL condition (all when it is empty).
        /// </summary>
        public IEnumerable<Win32_Service> GetWinServices(string condition)
        {
            var wql = "SELECT * FROM Win32_Service" + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition);
            return Query(wql).Cast<ManagementBaseObject>().Select(o => new Win32_Service(o)).ToList();
        }

        /// <summary>
        /// Returns the services the given service depends on.
        /// </summary>
        public IEnumerable<Win32_Service> GetWinServiceDependencies(string name)
        {
            var wql = string.Format("ASSOCIATORS OF {{Win32_Service.Name='{0}'}} WHERE AssocClass=Win32_DependentService Role=Dependent", EscapeParam(name));
            return Query(wql).Cast<ManagementBaseObject>().Select(o => new Win32_Service(o)).ToList();
        }

        /// <summary>
        /// Starts a Windows service.
        /// </summary>
        public void StartWinService(string name)
        {
            InvokeService(name, "StartService", null);
        }

        /// <summary>
        /// Stops a Windows service.
        /// </summary>
        public void StopWinService(string name)
        {
            InvokeService(name, "StopService", null);
        }

        /// <inheritdoc />
        public void ChangeWinServiceStartMode(string name, ServiceStartMode startMode)
        {
            var mode = startMode == ServiceStartMode.Automatic ? "Automatic" : startMode.ToString();
            InvokeService(name, "ChangeStartMode", p => p["StartMode"] = mode);
        }

        /// <summary>
        /// Changes the settings of a Windows service; only the given settings change.
        /// </summary>
        /// <param name="name">Service name.</param>
        /// <param name="dependencies">Names of the services it depends on.</param>
        public void ChangeWinService(string name, string[] dependencies = null)
        {
            InvokeService(name, "Change", p =>
            {
                if (dependencies != null)
                    p["ServiceDependencies"] = dependencies;
            });
        }

        /// <summary>
        /// Waits until a Windows service reaches a state.
        /// </summary>
        /// <returns>True when the state was reached within the timeout.</returns>
        public bool WaitForWinServiceState(string name, ServiceControllerStatus state, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (GetWinService(name).State == state)
                    return true;
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        private void InvokeService(string name, string method, Action<ManagementBaseObject> setParameters)
        {
            var service = (ManagementObject)GetWinService(name).ManagementObject;
            var inParams = service.GetMethodParameters(method);
            if (setParameters != null)
                setParameters(inParams);
            var outParams = service.InvokeMethod(method, inParams, null);
            var code = outParams == null ? 0u : Convert.ToUInt32(outParams["ReturnValue"]);
            if (code != 0)
                throw new InvalidOperationException(string.Format("Win32_Service.{0} of '{1}' failed with return value {2}.", method, name, code));
        }

        #endregion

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
        protected static ManagementBaseObject Invoke(ManagementClass registry, string method, string key, string value)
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
