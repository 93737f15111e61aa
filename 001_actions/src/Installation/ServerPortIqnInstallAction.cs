using System;
using System.Text.RegularExpressions;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Server port
    /// </summary>
    public class ServerPortIqnInstallResult : ServerPortInstallResult
    {
        /// <summary>
        /// Set only for iSCSI ports; it stays null for other port types.
        /// </summary>
        public string Iqn { get; set; }
    }

    /// <summary>
    /// Sets server port IQN
    /// </summary>
    public class ServerPortIqnInstallAction : ServerPortInstallAction<ServerPortIqnInstallResult>
    {
        /// <summary>
        /// Gets or sets port name
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// Gets or sets server name
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // check if PortName not empty
                if (string.IsNullOrWhiteSpace(PortName))
                {
                    throw new ActionParameterException("Parameter: PortName");
                }

                // check if ServerName not empty
                if (string.IsNullOrWhiteSpace(ServerName))
                {
                    throw new ActionParameterException("Parameter: ServerName");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <returns >Result of the action execution.</returns>
        public override ServerPortIqnInstallResult Execute()
        {
            ServerPortIqnInstallResult result = base.Execute() ?? new ServerPortIqnInstallResult();

            try
            {
                var service = ServiceProxy.Connect(ComputerName, Credential);

                // PhysicalName selects the port within the connected service.
                var scsiPort = GetPort(service, PhysicalName);

                // Ports without iSCSI properties are left alone, and the action still reports
                // Success.
                if (scsiPort.ServerPortProperties is global::EvveVex.Executive.ServeriScsiPortPropertiesData iScsiPort)
                {
                    var newIqn = GenerateIqn(iScsiPort.NodeName);
                    
                    // Properties are written and reinitialization awaited only when the IQN
                    // changes, so a repeat run with the same names changes nothing.
                    if (newIqn.Equals(iScsiPort.NodeName) == false)
                    {
                        iScsiPort.NodeName = newIqn;

                        service.StorageProxy.SetServerPortProperties(scsiPort.Id, iScsiPort);

                        WaitReinitialization(service, PhysicalName);
                    }
                    
                    result.Iqn = newIqn;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // all tests passed - return success state
            result.State = ResultState.Success;

            return result;
        }

        /// <summary>
        /// Example: base "iqn.x:old", ServerName "Srv_1", PortName "Port 2" becomes
        /// "iqn.x:Srv-1-Port 2", then "iqn.x:srv-1-port2" once the space is dropped and the text is
        /// lowercased.
        /// </summary>
        private string GenerateIqn(string baseName)
        {
            // Only the text before the first colon is kept; a name without a colon is kept whole.
            var splitted = baseName.Split(':');
            var serverPrefix = splitted[0];

            // to generate unique IQN for each port we add server name and port name
            var iqn = serverPrefix + ":" + ServerName + "-" + PortName;

            // fix common mistakes
            iqn = iqn.Replace('_', '-');
            // Collapses dash runs, including those made from underscores: "a__b" becomes "a-b".
            // This runs before invalid characters are removed, so "a- -b" still ends as "a--b".
            iqn = Regex.Replace(iqn, @"\-+", "-");

            // remove invalid characters
            // a-z, A-Z, 0-9, '.' (dot), ':' (colon), '-' (dash)
            iqn = Regex.Replace(iqn, @"[^a-zA-Z0-9.:-]", "");

            // check maximum allowed length
            if (iqn.Length > 127)
            {
                // Names longer than 127 characters are cut to 126; a name of exactly 127 is kept.
                iqn = iqn.Substring(0, 126);
            }

            // '/' character is dissallowed, hence no path
            return iqn.ToLowerInvariant();
        }
    }
}
