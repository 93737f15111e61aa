using System;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Defines a set of Host Service system information.
    /// </summary>
    public class SystemInfoInstallResult : ManagementActionResult
    {
        /// <summary>
        /// Gets or sets the Fully Qualified Name of the host.
        /// </summary>
        public string FullyQualifiedName { get; set; }
        /// <summary>
        /// Gets or sets the version of Windows able to be managed by the Host Service.
        /// </summary>
        public Version Version { get; set; }
        /// <summary>
        /// Gets or sets the service pack version of Windows able to be managed by the Host Service.
        /// </summary>
        public Version ServicePackVersion { get; set; }
        /// <summary>
        /// Gets or sets the Operating System SKU of Windows able to be managed by the Host Service.
        /// </summary>
        public long OperatingSystemSku { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the host runs a server edition of Windows.
        /// </summary>
        public bool IsServer { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the Host Service is 64bit.
        /// </summary>
        public bool Is64Bit { get; set; }
        /// <summary>
        /// Gets or sets the root path of the Host Service operating system drive.
        /// </summary>
        public string SystemDrive { get; set; }
        /// <summary>
        /// Gets or sets the root path of the Host Service operating system.
        /// </summary>
        public string WindowsDirectory { get; set; }
        /// <summary>
        /// Gets or sets the local date and time of the Host Service.
        /// </summary>
        public string LocalDateTime { get; set; }
        /// <summary>
        /// Gets or sets the iSCSI node name of the host.
        /// </summary>
        public string IscsiNodeName { get; set; }
    }

    /// <summary>
    /// Defines the action to get Host Service system information.
    /// </summary>
    public class GetSystemInfoInstallAction : ManagementAction<SystemInfoInstallResult>
    {
        /// <summary>
        /// When overridden by a derived class, represents the entry method for performing the operation.
        /// </summary>
        /// <returns>
        /// The overridden <see cref="ExecResult{T}"/> method may return an instance of the <see cref="ExecResult{T}" />, or <B>null</B> if no result is available.
        /// </returns>
        public override SystemInfoInstallResult Execute()
        {
            // base.Execute() may return null; a fresh result is used then so the properties below
            // always have a target.
            var result = base.Execute() ?? new SystemInfoInstallResult();
            try
            {
                // One proxy is cast to both IHostService and IIscsiInitiatorService, so it must
                // implement both or the cast throws InvalidCastException.
                var proxy = ManagementProxy.Connect(ComputerName, Credential);
                result.FullyQualifiedName = ((IHostService)proxy).FullyQualifiedName;
                result.Version = ((IHostService)proxy).Version;
                result.ServicePackVersion = ((IHostService) proxy).ServicePackVersion;
                result.OperatingSystemSku = ((IHostService)proxy).OperatingSystemSku;
                result.IsServer = ((IHostService)proxy).IsServer;
                result.Is64Bit = ((IHostService)proxy).Is64Bit;
                result.SystemDrive = ((IHostService) proxy).SystemDrive;
                result.WindowsDirectory = ((IHostService)proxy).WindowsDirectory;
                result.LocalDateTime = ((IHostService)proxy).LocalDateTime;
                // If this cast or read fails, the host values already read are discarded, because
                // the exception leaves the method.
                result.IscsiNodeName = ((IIscsiInitiatorService)proxy).iSCSINodeName;
            }
            catch (Exception ex)
            {
                // Logged and rethrown with the original stack trace, so State is never set to
                // Success on failure.
                DeploymentLog.Write(ex);
                throw;
            }

            // Reached only when every property read above has completed.
            result.State = ResultState.Success;
            return result;
        }
    }
}
