using EvveVex.Executive;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using System.Threading;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Represents the result of a <see cref="DiskDiscoverIndexInstallAction" /> execution.
    /// </summary>
    public class DiskDiscoverIndexInstallResult : ExecutiveActionResult
    {
        /// <summary>
        /// Gets or sets the disk index.
        /// </summary>
        /// <value>
        /// The disk index.
        /// </value>
        public int DiskIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the system.
        /// </summary>
        /// <value>
        /// The name of the system.
        /// </value>
        public string SystemName { get; set; }
    }

    /// <summary>
    /// Represents an action that waits until a virtual disk is discovered with a disk index on EvveVex Server Host
    /// </summary>
    public class DiskDiscoverIndexInstallAction : ExecutiveAction<DiskDiscoverIndexInstallResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiskDiscoverIndexInstallAction"/> class.
        /// </summary>
        public DiskDiscoverIndexInstallAction()
        {
            // With the 10-second poll interval in Execute, this default allows about 30 attempts.
            this.Timeout = TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// Gets or sets the virtual disk uid.
        /// </summary>
        /// <value>
        /// The virtual disk uid.
        /// </value>
        public string VirtualDiskId { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Validates the configured parameters and throws an exception if the configuration is invalid; otherwise, passes.
        /// </summary>
        /// <returns>A Boolean identifying whether the operation occurred as expected.</returns>
        /// <exception cref="ActionParameterException">Thrown when the action has missing or invalid configuration.</exception>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualDiskId))
                {
                    throw new ActionParameterException($"Parameter: {nameof(this.VirtualDiskId)}");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the action using the configured parameters.
        /// </summary>
        /// <returns>
        /// The execution result.
        /// </returns>
        public override DiskDiscoverIndexInstallResult Execute()
        {
            var result = base.Execute() ?? new DiskDiscoverIndexInstallResult();
            try
            {
                var proxy = ServiceProxy.Connect(this.ComputerName, this.Credential).StorageProxy;

                var managementProxy = new EvveVexManagementService(this.ComputerName);
                var serverId = managementProxy.ServerId.GetValueOrDefault();

                var done = false;
                var tStart = DateTime.Now;
                do
                {
                    // A disk matches only on this host: the same virtual disk ID and a HostId
                    // equal to this server's ID. new Guid throws FormatException when HostId is
                    // not a GUID string.
                    var disk = proxy.GetPhysicalDisks().OfType<EvveVexDiskData>().FirstOrDefault(d => this.VirtualDiskId.Equals(d.VirtualDiskId) && serverId.Equals(new Guid(d.HostId)));
                    // Both a disk index other than -1 and a non-blank system name are needed. A
                    // disk that is found but not yet enumerated keeps the loop polling.
                    done = disk != null && disk.DiskIndex > -1 && !string.IsNullOrWhiteSpace(disk.SystemName);
                    if (done)
                    {
                        result.DiskIndex = disk.DiskIndex;
                        result.SystemName = disk.SystemName;
                        break;
                    }

                    // The deadline is checked after the sleep, so the wait can exceed Timeout by
                    // up to 10 seconds. The do-while makes at least one attempt even with a zero
                    // Timeout.
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                }
                while (DateTime.Now - tStart < this.Timeout);

                // Running out of time is reported as a DeploymentException, which the catch logs
                // and rethrows.
                if (!done)
                {
                    throw new DeploymentException(Resources.ReenumerateException);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Passed;
            return result;
        }
    }
}
