using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Security;
using System.Xml.Linq;
using DiscUtils.Iso9660;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Management;
using Xunit;

namespace SmartDeployment.Tests.WindowsHostActions
{
    /// <summary>
    /// A Windows host as the actions reach it through ManagementProxy: it records the calls and answers what a test
    /// sets (by member name, e.g. "get_SecureBootEnabled"), defaults otherwise.
    /// </summary>
    public class RecordingHost : DispatchProxy
    {
        public readonly List<string> Calls = new List<string>();
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();

        /// <summary>Registers a new host under a name of its own and returns it with that name.</summary>
        public static RecordingHost Register(out string computerName)
        {
            var service = Create<IEvveVexManagementService, RecordingHost>();
            computerName = "winhost-" + Guid.NewGuid().ToString("N");
            ManagementProxy.RegisterService(computerName, null, service);
            return (RecordingHost)(object)service;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(targetMethod.Name + "(" + string.Join(",", (args ?? new object[0]).Select(a => a is Array array ? string.Join("+", array.Cast<object>()) : a)) + ")");
            Func<object[], object> answer;
            if (Answers.TryGetValue(targetMethod.Name, out answer))
                return answer(args);
            var type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// The Windows host family. Windows can't be had here: the tests cover what the actions decide without the
    /// host (parameters, result rules, what they ask of the host through ManagementProxy), and run for real what works
    /// on local files and processes.
    /// </summary>
    [Collection(Management.ManagementProxyCollection.Name)]
    public class WindowsHostActionsTests
    {
        private static readonly Dictionary<string, Func<object>> MissingParameterCases = new Dictionary<string, Func<object>>
        {
            // services
            { "WinServiceStartedPrerequisite", () => new WinServiceStartedPrerequisite().Execute() },
            { "WinServiceStartModePrerequisite", () => new WinServiceStartModePrerequisite().Execute() },
            { "StartWinServiceInstallAction", () => new StartWinServiceInstallAction().Execute() },
            { "StopWinServiceInstallAction", () => new StopWinServiceInstallAction().Execute() },
            { "WinServiceStartModeInstallAction", () => new WinServiceStartModeInstallAction().Execute() },
            // network adapters and iSCSI
            { "RenameNetworkAdapter", () => new RenameNetworkAdapter { DeviceId = "7" }.Execute() },
            { "SetNetworkAdapterBindings", () => new SetNetworkAdapterBindings().Execute() },
            { "PingInstallAction", () => new PingInstallAction().Execute() },
            { "ConnectToIscsiTargetAction", () => new ConnectToIscsiTargetAction { IscsiTargets = new[] { "iqn.2000-08.com.example:t1", " " } }.Execute() },
            // disks
            { "DiskFormatPrerequisite", () => new DiskFormatPrerequisite().Execute() },
            { "DiskFormatInstallAction", () => new DiskFormatInstallAction().Execute() },
            { "DiskFreeSpacePrerequisite", () => new DiskFreeSpacePrerequisite { Disk = "C:" }.Execute() },
            { "UnformattedPhysicalDiskPrerequisite", () => new UnformattedPhysicalDiskPrerequisite { PhysicalDiskCount = -1 }.Execute() },
            { "DiskReenumeratePrerequisite", () => new DiskReenumeratePrerequisite().Execute() },
            // shares
            { "SmbShareInstallAction", () => new SmbShareInstallAction { Name = "share" }.Execute() },
            { "SmbSharePrerequisite", () => new SmbSharePrerequisite { Path = @"C:\share" }.Execute() },
            // products and files
            { "InstallMsiPackageInstallAction", () => new InstallMsiPackageInstallAction { MsiPackage = "no-such-package.msi" }.Execute() },
            { "GetMsiPropertiesInstallAction", () => new GetMsiPropertiesInstallAction().Execute() },
            { "ProductVersionInstallAction", () => new ProductVersionInstallAction { Installer = typeof(WindowsHostActionsTests).Assembly.Location }.Execute() },
            { "FileHashPrerequisite", () => new FileHashPrerequisite { Path = @"C:\file" }.Execute() },
            { "DownloadFileInstallAction", () => new DownloadFileInstallAction { SourcePath = @"C:\file" }.Execute() },
            // the update's file backup and restore: a file below the storage server's install path, never a rooted one
            { "BackupFileInstallAction", () => new EvveVex.SmartDeployment.Actions.Update.BackupFileInstallAction().Execute() },
            { "RestoreFileInstallAction", () => new EvveVex.SmartDeployment.Actions.Update.RestoreFileInstallAction { File = Path.GetTempPath() }.Execute() },
            { "HotfixesPrerequisite", () => new HotfixesPrerequisite { Rules = new HotfixValidationRule[] { null } }.Execute() },
            // host settings and facts
            { "SetCurrentTimeZone", () => new SetCurrentTimeZone().Execute() },
            { "CpuPrerequisite", () => new CpuPrerequisite().Execute() },
            { "RamPrerequisite", () => new RamPrerequisite().Execute() },
            { "ScreenResolutionPrerequisite", () => new ScreenResolutionPrerequisite { Width = 1024 }.Execute() },
            { "RunningProcessPrerequisite", () => new RunningProcessPrerequisite { Process = new string[0] }.Execute() },
            { "SystemVersionPrerequisite", () => new SystemVersionPrerequisite().Execute() },
            // the guest's autounattend ISO: a static address needs its DNS servers
            { "CreateAutounattendIso", () => new EvveVex.SmartDeployment.Actions.GuestOs.CreateAutounattendIso { Path = "a.iso", ImageName = "image", ComputerName = "vm1", AdministratorPassword = Secure("pw"), InterfaceId = "00-15-5D-00-00-01", IpAddress = IPAddress.Loopback, DefaultGateway = IPAddress.Loopback }.Execute() },
            { "HbaPrerequisite", () => new HbaPrerequisite { FCPortCount = 2, NICPortCount = 1, TotalPortCount = 2 }.Execute() },
            { "RunPortConfigurationScriptInstallAction", () => new RunPortConfigurationScriptInstallAction { DeviceId = "7" }.Execute() },
            { "ActivatePowerPlanInstallAction", () => new ActivatePowerPlanInstallAction().Execute() },
            { "AddServiceDependencyInstallAction", () => new AddServiceDependencyInstallAction { ServiceName = "dcsx" }.Execute() },
            // users: a quote in a name would break the command line the account is made with
            { "CreateLocalAdminUserInstallAction", () => new CreateLocalAdminUserInstallAction { UserName = "dcs\"admin", Password = Secure("pw") }.Execute() },
        };

        public static TheoryData<string, string> MissingParameters()
        {
            return new TheoryData<string, string>
            {
                { "WinServiceStartedPrerequisite", "ServiceName" }, { "WinServiceStartModePrerequisite", "ServiceName" },
                { "StartWinServiceInstallAction", "ServiceName" }, { "StopWinServiceInstallAction", "ServiceName" },
                { "WinServiceStartModeInstallAction", "ServiceName" },
                { "RenameNetworkAdapter", "AdapterName" }, { "SetNetworkAdapterBindings", "DeviceId" },
                { "PingInstallAction", "HostNameOrAddress" }, { "ConnectToIscsiTargetAction", "IscsiTargets" },
                { "DiskFormatPrerequisite", "DriveId" }, { "DiskFormatInstallAction", "DriveId" },
                { "DiskFreeSpacePrerequisite", "FreeSpace" }, { "UnformattedPhysicalDiskPrerequisite", "PhysicalDiskCount" },
                { "DiskReenumeratePrerequisite", "DriveId" },
                { "SmbShareInstallAction", "Path" }, { "SmbSharePrerequisite", "Name" },
                { "InstallMsiPackageInstallAction", "MsiPackage" }, { "GetMsiPropertiesInstallAction", "MsiDatabase" },
                { "ProductVersionInstallAction", "InstallPath" }, { "FileHashPrerequisite", "Md5Hash" },
                { "DownloadFileInstallAction", "DestinationPath" }, { "HotfixesPrerequisite", "Rules" },
                { "SetCurrentTimeZone", "TimeZoneId" }, { "CpuPrerequisite", "CpuCount" }, { "RamPrerequisite", "RamSize" },
                { "ScreenResolutionPrerequisite", "Height" }, { "RunningProcessPrerequisite", "Process" },
                { "SystemVersionPrerequisite", "Versions" }, { "CreateLocalAdminUserInstallAction", "UserName" },
                { "CreateAutounattendIso", "DnsServers" }, { "ActivatePowerPlanInstallAction", "PowerPlan" },
                { "AddServiceDependencyInstallAction", "Dependency" }, { "BackupFileInstallAction", "FilePath" },
                { "RestoreFileInstallAction", "FilePath" }, { "HbaPrerequisite", "TotalPortCount" },
                { "RunPortConfigurationScriptInstallAction", "OutputFile" },
            };
        }

        [Theory]
        [MemberData(nameof(MissingParameters))]
        public void A_missing_or_bad_parameter_is_refused_before_the_host_is_reached(string action, string parameter)
        {
            var exception = Assert.Throws<ActionParameterException>(() => MissingParameterCases[action]());
            Assert.Equal("Parameter: " + parameter, exception.Message);
        }

        [Theory]
        [InlineData("RenameNetworkAdapter", false)]
        [InlineData("RenameNetworkAdapter", true)]
        [InlineData("SetNetworkAdapterBindings", false)]
        [InlineData("SetNetworkAdapterBindings", true)]
        [InlineData("ConnectToIscsiTargetAction", false)]
        [InlineData("ConnectToIscsiTargetAction", true)]
        [InlineData("PinIscsiInitiatorIqnInstallAction", false)]
        [InlineData("PinIscsiInitiatorIqnInstallAction", true)]
        [InlineData("ExecutiveRankInstallAction", false)]
        [InlineData("ExecutiveShutdownDirtyInstallAction", false)]
        [InlineData("PrepareGptDisks", false)]
        public void A_host_setting_is_asked_of_the_host_and_its_refusal_is_not_hidden(string action, bool hostRefuses)
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            const string iqn = "iqn.1991-05.com.microsoft:host1";
            host.Answers["get_iSCSINodeName"] = a => iqn;
            foreach (var method in new[] { "RenameNetworkAdapter", "SetNetworkAdapterBindings", "QuikIscsiConnect", "SetiSCSINodeName" })
                host.Answers[method] = a => hostRefuses ? throw new InvalidOperationException("refused by the host") : null;

            Func<IActionResult> run;
            string[] expected;
            switch (action)
            {
                case "RenameNetworkAdapter":
                    run = () => new RenameNetworkAdapter { ComputerName = computer, DeviceId = "7", AdapterName = "iSCSI-A" }.Execute();
                    expected = new[] { "RenameNetworkAdapter(7,iSCSI-A)" };
                    break;
                case "SetNetworkAdapterBindings":
                    run = () => new SetNetworkAdapterBindings { ComputerName = computer, DeviceId = "7", Bindings = new[] { "ms_tcpip6", "ms_server" }, Enable = false }.Execute();
                    expected = new[] { "SetNetworkAdapterBindings(7,ms_tcpip6+ms_server,False)" };
                    break;
                case "ConnectToIscsiTargetAction":
                    run = () => new ConnectToIscsiTargetAction { ComputerName = computer, IscsiTargets = new[] { "iqn.t1", "iqn.t2" } }.Execute();
                    expected = hostRefuses ? new[] { "QuikIscsiConnect(iqn.t1)" } : new[] { "QuikIscsiConnect(iqn.t1)", "QuikIscsiConnect(iqn.t2)" };
                    break;
                // the storage server's rank and dirty-shutdown flag, in its registry key on the host
                case "ExecutiveRankInstallAction":
                    run = () => new ExecutiveRankInstallAction { ComputerName = computer, Rank = 5 }.Execute();
                    expected = new[] { "set_Rank(5)" };
                    break;
                case "ExecutiveShutdownDirtyInstallAction":
                    run = () => new ExecutiveShutdownDirtyInstallAction { ComputerName = computer }.Execute();
                    expected = new[] { "set_ShutdownDirty(1)" };
                    break;
                // no unpartitioned GPT disk: nothing to prepare
                case "PrepareGptDisks":
                    host.Answers["GetDisks"] = a => new EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage.MSFT_Disk[0];
                    run = () => new EvveVex.SmartDeployment.Actions.GuestOs.PrepareGptDisks { ComputerName = computer }.Execute();
                    expected = new[] { "RefreshDisks()", "GetDisks()" };
                    break;
                default:
                    run = () => new PinIscsiInitiatorIqnInstallAction { ComputerName = computer }.Execute();
                    expected = new[] { "get_iSCSINodeName()", "SetiSCSINodeName(" + iqn + ")" };
                    break;
            }

            if (hostRefuses)
            {
                Assert.Equal("refused by the host", Assert.Throws<InvalidOperationException>(() => run()).Message);
            }
            else
            {
                var result = run();
                Assert.Equal(ResultState.Passed, result.State);
                var pinned = result as PinIscsiInitiatorIqnActionResult;
                if (pinned != null)
                    Assert.Equal(iqn, pinned.ISCSINodeName);
            }
            Assert.Equal(expected, host.Calls);
        }

        [Theory]
        [InlineData(true, true, ResultState.Passed)]
        [InlineData(false, false, ResultState.Passed)]
        [InlineData(false, true, ResultState.Failed)]
        [InlineData(true, false, ResultState.Failed)]
        public void Secure_boot_must_be_as_the_deployment_wants_it(bool hostSecureBoot, bool wanted, ResultState expected)
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            host.Answers["get_SecureBootEnabled"] = a => hostSecureBoot;

            Assert.Equal(expected, new SecureBootPrerequisite { ComputerName = computer, Enabled = wanted }.Execute().State);
        }

        [Theory]
        [InlineData("msi", true)]
        [InlineData("msi", false)]
        [InlineData("non-msi", true)]
        [InlineData("non-msi", false)]
        public void An_installed_product_is_found_with_its_version_and_a_missing_one_fails(string kind, bool installed)
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            var upgradeCode = Guid.NewGuid();
            var product = installed ? new UninstallProduct { DisplayVersion = "14.29.30133", InstallLocation = @"C:\Program Files\Product" } : null;
            host.Answers["FindUninstallProduct"] = a => (Guid)a[0] == upgradeCode ? product : null;
            host.Answers["FindUninstallNonMsiProduct"] = a => (string)a[0] == "{PRODUCT-CODE}" ? product : null;

            var result = kind == "msi"
                ? new ProductPrerequisite { ComputerName = computer, MsiPackageUpgradeCode = upgradeCode }.Execute()
                : new NonMsiProductPrerequisite { ComputerName = computer, ProductCode = "{PRODUCT-CODE}" }.Execute();

            Assert.Equal(installed ? ResultState.Passed : ResultState.Failed, result.State);
            Assert.Equal(installed ? new Version(14, 29, 30133) : null, result.DetectedVersion);
            Assert.Equal(installed ? @"C:\Program Files\Product" : null, result.InstallLocation);
        }

        [Fact]
        public void A_server_feature_the_host_does_not_report_is_not_validated()
        {
            string computer;
            var host = RecordingHost.Register(out computer);

            var result = new ServerFeaturePrerequisite { ComputerName = computer, Feature = ServerComponent.MultipathIO }.Execute();

            Assert.Equal(ResultState.Failed, result.State);
            Assert.Null(result.Feature);
            Assert.Equal(new[] { "FindServerComponents(MultipathIO)" }, host.Calls);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_server_feature_is_added_with_its_management_tools_and_the_restart_it_needs_is_reported(bool restart)
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            host.Answers["AddServerComponent"] = a => { a[2] = restart; return null; };

            var result = new ServerFeatureInstallAction { ComputerName = computer, Feature = ServerComponent.FailoverClustering }.Execute();

            Assert.Equal(ResultState.Passed, result.State);
            Assert.Equal(restart, result.RestartRequired);
            Assert.Equal(new[] { "AddServerComponent(FailoverClustering,True,)" }, host.Calls);
        }

        [Fact]
        public void An_active_power_plan_is_left_as_it_is()
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            host.Answers["IsPowerPlanActive"] = a => true;

            var result = new ActivatePowerPlanInstallAction { ComputerName = computer, PowerPlan = "SCHEME_MIN" }.Execute();

            Assert.Equal(ResultState.Passed, result.State);
            Assert.Equal(new[] { "IsPowerPlanActive(Win32_PowerPlan.InstanceID=\"Microsoft:PowerPlan\\\\{8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c}\")" }, host.Calls);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_dependency_of_a_missing_service_is_skipped_only_when_asked(bool skip)
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            host.Answers["GetWinServices"] = a => new EvveVex.Integrations.Common.Management.root.CIMV2.Win32_Service[0];
            var action = new AddServiceDependencyInstallAction { ComputerName = computer, ServiceName = "Dcs'x", Dependency = "MSiSCSI", SkipIfServiceNotFound = skip };

            if (skip)
                Assert.Equal(ResultState.Passed, action.Execute().State);
            else
                Assert.Equal("Service 'Dcs'x' cannot be found.", Assert.Throws<InvalidOperationException>(() => action.Execute()).Message);
            Assert.Equal(new[] { "GetWinServices(Name='Dcs\\'x')" }, host.Calls);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        public void Hotfixes_are_missing_when_a_file_is_older_than_the_rule_wants(int revision, bool missing)
        {
            // the rules are checked on the files themselves: here on this test's own assembly
            var file = typeof(WindowsHostActionsTests).Assembly.Location;
            var version = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(file).FileVersion);
            var rules = new[]
            {
                new HotfixValidationRule { FileName = file, KbName = "KB100", Revisions = new Dictionary<Version, int[]> { { new Version(version.Major, version.Minor, version.Build), new[] { version.Revision + revision } } } },
                new HotfixValidationRule { FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), KbName = "KB200", Revisions = new Dictionary<Version, int[]>() },
            };

            var result = new HotfixesPrerequisite { Rules = rules }.Execute();

            Assert.Equal(missing ? ResultState.Failed : ResultState.Passed, result.State);
            Assert.Equal(missing ? new[] { "KB100" } : new string[0], result.MissingHotfixes);
        }

        [Fact]
        public void The_storage_servers_hotfix_is_looked_for_in_the_drivers_folder_of_the_hosts_windows_directory()
        {
            string computer;
            var host = RecordingHost.Register(out computer);
            host.Answers["get_WindowsDirectory"] = a => @"C:\Windows";

            // the driver is read on the host's admin share, which this machine can't reach: no hotfix is found missing
            var result = new ExecutiveHotfixesPrerequisite { ComputerName = computer }.Execute();

            Assert.Equal(ResultState.Passed, result.State);
            Assert.Empty(result.MissingHotfixes);
            Assert.Contains("get_WindowsDirectory()", host.Calls);
        }

        [Theory]
        [InlineData("127.0.0.1", ResultState.Passed)]
        [InlineData("no-such-host.invalid", ResultState.Failed)]
        public void Ping_reports_whether_the_address_answers(string address, ResultState expected)
        {
            Assert.Equal(expected, new PingInstallAction { HostNameOrAddress = address, PingTimeout = 2000 }.Execute().State);
        }

        [Fact]
        public void The_product_version_is_what_the_installer_writes_and_an_old_answer_is_never_read()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "winhost-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var versionFile = Path.Combine(folder, "version_info.txt");
                var installer = Path.Combine(folder, "installer.sh");
                File.WriteAllText(installer, "#!/bin/sh\n[ \"$1 $2\" = '\\scripted \\version' ] && printf '10.0.7.1\\n" + folder + "/eula.rtf\\n' > '" + versionFile + "'\n");
                File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

                var result = new ProductVersionInstallAction { Installer = installer, InstallPath = folder }.Execute();
                Assert.Equal(ResultState.Passed, result.State);
                Assert.Equal(new Version(10, 0, 7, 1), result.Version);
                Assert.Equal(folder + "/eula.rtf", result.EulaFilePath);

                // an installer that answers nothing: the answer of the run before is deleted first, not read
                File.WriteAllText(installer, "#!/bin/sh\nexit 0\n");
                Assert.Throws<FileNotFoundException>(() => new ProductVersionInstallAction { Installer = installer, InstallPath = folder }.Execute());
                Assert.False(File.Exists(versionFile));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void The_guest_autounattend_iso_is_built_with_the_host_name_its_addresses_and_iscsi_interfaces()
        {
            var folder = Path.Combine(Path.GetTempPath(), "winhost-" + Guid.NewGuid().ToString("N"));
            var iso = Path.Combine(folder, "vm1.iso");
            try
            {
                var result = new EvveVex.SmartDeployment.Actions.GuestOs.CreateAutounattendIso
                {
                    Path = iso, ImageName = "Windows Server 2022 SERVERSTANDARD", ComputerName = "VM1", AdministratorPassword = Secure("Pa55!"),
                    InterfaceId = "00-15-5D-00-00-01", IscsiInterfaces = new[] { "00-15-5D-00-00-02" }, IpAddress = IPAddress.Parse("198.51.100.7"),
                    Cidr = 25, DefaultGateway = IPAddress.Parse("198.51.100.1"), DnsServers = new[] { IPAddress.Parse("198.51.100.53") }, LanguagePackTag = "en-US"
                }.Execute();

                XDocument xml;
                using (var stream = File.OpenRead(iso))
                using (var file = new CDReader(stream, true).OpenFile("Autounattend.xml", FileMode.Open))
                    xml = XDocument.Load(file);
                XNamespace ns = "urn:schemas-microsoft-com:unattend";
                Assert.Equal(ResultState.Passed, result.State);
                Assert.Equal("VM1", xml.Descendants(ns + "ComputerName").Single().Value);
                Assert.Equal("198.51.100.7/25", xml.Descendants(ns + "UnicastIpAddresses").Single().Element(ns + "IpAddress").Value);
                Assert.Equal("198.51.100.1", xml.Descendants(ns + "NextHopAddress").Single().Value);
                Assert.Equal("198.51.100.53", xml.Descendants(ns + "DNSServerSearchOrder").Single().Element(ns + "IpAddress").Value);
                Assert.Equal(new[] { "00-15-5D-00-00-01", "00-15-5D-00-00-01", "00-15-5D-00-00-02" }, xml.Descendants(ns + "Interface").Select(i => i.Element(ns + "Identifier").Value));
                Assert.Equal("Pa55!AdministratorPassword", System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(xml.Descendants(ns + "AdministratorPassword").Single().Element(ns + "Value").Value)));
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
                secure.AppendChar(c);
            return secure;
        }
    }
}
