using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.Executive;
using EvveVex.Executive.FC;
using EvveVex.Executive.iSCSI;
using EvveVex.SmartDeployment.Common.Executive;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public abstract class ServerPortInstallResult : ExecutiveActionResult
    {
    }

    public abstract class ServerPortInstallAction<T> : ExecutiveAction<T>
        where T : ServerPortInstallResult
    {
        /// <summary>
        /// Gets or sets the physical name of the port to be configured.
        /// </summary>
        public string PhysicalName { get; set; }

        /// <summary>
        /// Gets or sets the stabilization time interval to consider port configuration is completed. 
        /// <para>Default value is 60 seconds.</para>
        /// </summary>
        public TimeSpan Timeout { get; set; }

        protected ServerPortInstallAction()
        {
            this.Timeout = TimeSpan.FromSeconds(60);
        }

        public override bool ValidateParameters()
        {
            var basicCheck = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(PhysicalName))
                {
                    throw new ActionParameterException("Parameter: PhysicalName");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return basicCheck;
        }

        protected void WaitReinitialization(EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> agent, string physicalName)
        {
            var checkInterval = TimeSpan.FromSeconds(2);
            int nReady = 0;
            var stopWatch = Stopwatch.StartNew();

            do
            {
                Thread.Sleep(checkInterval < Timeout ? checkInterval : Timeout);
                if (IsPortReady(agent, physicalName))
                {
                    nReady++;
                }
            } while (nReady != 2 && stopWatch.Elapsed < Timeout);
            stopWatch.Stop();

            if (nReady != 2)
            {
                throw new TimeoutException();
            }
        }

        protected bool IsPortReady(EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> agent, string physicalName)
        {
            var port = GetPort(agent, physicalName);

            var iSCSIPort = port as ServeriScsiPortData;
            if (iSCSIPort != null)
            {
                return iSCSIPort.IScsiPortStateInfo.PortalsState[0].State == PortalState.Ready;
            }

            var fibrePort = port as ServerFcPortData;
            if (fibrePort != null)
            {
                return fibrePort.StateInfo.State == PortState.Target;
            }

            throw new NotSupportedException(string.Format(Resources.NotSupportedServerPortType, port.GetType()));
        }

        internal static ServerScsiPortData GetPort(EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> agent, string physicalName)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }
            if (string.IsNullOrWhiteSpace(physicalName))
            {
                throw new ArgumentException(null, "physicalName");
            }

            var port = agent.StorageProxy.GetPorts().OfType<ServerScsiPortData>()
                .FirstOrDefault(p => physicalName.Equals(p.PhysicalName, StringComparison.OrdinalIgnoreCase));
            if (port == null)
            {
                throw new Exception(string.Format(Resources.ServerPortNotFound, physicalName));
            }

            return port;
        }
    }

    public abstract class ServerPortInstallAction : ServerPortInstallAction<ServerPortInstallResult>
    {
    }

}
