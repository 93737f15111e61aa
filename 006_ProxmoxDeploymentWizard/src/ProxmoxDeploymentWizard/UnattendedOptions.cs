/*
 * Defines the command-line option sets that the CommandLine library parses for unattended runs,
 * one class per verb. The "deploy" verb has no options of its own and takes everything from the
 * abstract base: cluster address, credentials, two passwords, the configuration file, and which
 * Windows image to install. The "download" verb does not derive from the base, so it needs no
 * connection details; it selects images with its own enum types, which allow an "All" value, and
 * adds a retry count.
 */
using CommandLine;
using EvveVex.SmartDeployment.Actions.GuestOs;
using ProxmoxDeploymentWizard.Model;
using System.Collections.Generic;

namespace ProxmoxDeploymentWizard
{
    /// <summary>
    /// Carries no Verb attribute, so its options are reached only through a derived verb class such
    /// as UnattendedDeployOptions.
    /// </summary>
    public abstract class UnattendedBaseOptions
    {
        [Option('a', "address", Required = true, HelpText = "Proxmox cluster node name or IP address.")]
        public string Address { get; set; }

        /// <summary>
        /// With a space separator and Min and Max both 2, exactly two values must follow the
        /// switch; for example "-c root secret" yields the sequence ["root", "secret"], in
        /// username-then-password order.
        /// </summary>
        [Option('c', "credential", Required = true, Separator = ' ', Min = 2, Max = 2, HelpText = "Proxmox cluster node username and password.")]
        public IEnumerable<string> Credential { get; set; }

        [Option('p', "dcsadminpassword", Required = true, HelpText = "DcsAdmin password.")]
        public string DcsAdminPassword { get; set; }

        [Option('d', "administratorpassword", Required = true, HelpText = "Administrator password.")]
        public string AdministratorPassword { get; set; }

        /// <summary>
        /// A bool option acts as a flag: it is true when -s is present and false when it is left
        /// out.
        /// </summary>
        [Option('s', "nssuppress", Required = false, Default = false, HelpText = "Do not produce a warning if the virtual machine name check with nslookup returns the positive result.")]
        public bool NsLookupSuppress { get; set; }

        [Option('f', "file", Required = true, HelpText = "Configuration XML file path.")]
        public string TemplateFile { get; set; }

        [Option('e', "expertpool", Required = false, Default = false, HelpText = "Load the expert pool settings from the xml.")]
        public bool ExpertPool { get; set; }

        /// <summary>
        /// Deploy parses this as OperatingSystemType, while download uses WinType for the same -t
        /// switch, so the two verbs accept different sets of values.
        /// </summary>
        [Option('t', "wintype", Required = false, Default = OperatingSystemType.DesktopExperience, HelpText = "Windows type of the operating system. Supported values: DesktopExperience|Core.")]
        public OperatingSystemType WinType { get; set; }

        [Option('w', "winver", Required = false, Default = KnownWindowsVersion.Server2025, HelpText = "Windows version of the ISO image to be used. Supported values: Server2016|Server2019|Server2022|Server2025. Note: Contoso does not offer Windows Server 2016 Core ISO.")]
        public KnownWindowsVersion WindowsVersion { get; set; }
    }

    /// <summary>
    /// The empty body is deliberate; every deploy option is inherited from UnattendedBaseOptions.
    /// </summary>
    [Verb("deploy", HelpText = "New deployment.")]
    public class UnattendedDeployOptions : UnattendedBaseOptions
    {
    }

    [Verb("download", HelpText = "Download installation files.")]
    public class UnattendedDownloadOptions
    {
        /// <summary>
        /// The short names 't' and 'w' repeat those of the base class without clashing, because
        /// each verb's options are parsed separately.
        /// </summary>
        [Option('t', "wintype", Required = false, Default = WinType.DesktopExperience, HelpText = "Windows type of the operating system. Supported values: DesktopExperience|Core|All.")]
        public WinType WinType { get; set; }

        [Option('w', "winver", Required = false, Default = WinVersion.Server2025, HelpText = "Download ISO images with the specified Windows version. Supported values: Server2016|Server2019|Server2022|Server2025|All. Note: Contoso does not offer Windows Server 2016 Core ISO.")]
        public WinVersion WindowsVersion { get; set; }

        /// <summary>
        /// Declared as int so that the negative value -1 can be parsed; 5 applies when -r is
        /// omitted.
        /// </summary>
        [Option('r', "retrycount", Required = false, Default = 5, HelpText ="Number of retries in case of initial download failure. Set this number to 0 to do no retries, -1 to retry infinitely until success.")]
        public int RetryCount { get; set; }
    }
}
