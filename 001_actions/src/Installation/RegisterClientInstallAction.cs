using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Defines the result of registering a client.
    /// </summary>
    public class RegisterClientResult : ExecutiveActionResult
    {
        /// <summary>
        /// Gets or sets a <see cref="ClientHostData"/> structure that contains information about the client.
        /// </summary>
        public ClientHostData Client { get; set; }
        
        /// <summary>
        /// Gets or sets an array of <see cref="ScsiPortData"/> structures that contain information about each port assigned to the client.
        /// </summary>
        public ScsiPortData[] Ports { get; set; }
    }

    /// <summary>
    /// Defines the action to register a client.
    /// </summary>
    public class RegisterClientInstallAction : ExecutiveAction<RegisterClientResult>
    {
        /// <summary>
        /// Gets or sets the name of the client.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets an array of port names with which to assign to the client.
        /// </summary>
        public string[] Ports { get; set; }

        /// <summary>
        /// When implemented in a derived class, test the supplied parameters to determine whether they are valid and are within range.D
        /// </summary>
        /// <returns>
        /// true if all parameters are considered valid; otherwise, false.
        /// </returns>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    throw new ActionParameterException("Parameter: Name");
                }
                // Ports may be null or empty, and then no ports are assigned; any blank entry
                // rejects the whole list.
                if (Ports != null && Ports.Any(string.IsNullOrWhiteSpace))
                {
                    throw new ActionParameterException("Parameter: Ports");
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
        /// When overridden by a derived class, represents the entry method for performing the operation.
        /// </summary>
        /// <returns>
        /// The overridden <see cref="ExecResult{T}"/> method may return an instance of the <see cref="ExecResult{T}" />, or <B>null</B> if no result is available.
        /// </returns>
        public override RegisterClientResult Execute()
        {
            var result = base.Execute() ?? new RegisterClientResult();

            try
            {
                var serviceProxy = ServiceProxy.Connect(ComputerName, Credential);
                // Empty default so the assignment loop does nothing when Ports is null.
                var ports = new ScsiPortData[0];
                if (Ports != null)
                {
                    // Names are matched case-insensitively against the server's port list. Names
                    // with no match are dropped without error, and repeats in Ports add nothing
                    // because the server list is filtered.
                    ports = serviceProxy.StorageProxy.GetPorts().Where(p => Ports.Contains(p.PortName, StringComparer.OrdinalIgnoreCase)).ToArray();
                }

                // Ports are resolved before registering, so a failure in GetPorts leaves no client
                // behind.
                var client = serviceProxy.StorageProxy.RegisterClientEx(Name);

                foreach (var port in ports)
                {
                    // If an assignment throws, the client stays registered with the ports assigned
                    // so far; the exception is rethrown.
                    serviceProxy.StorageProxy.AssignPort(client.Id, port.Id);
                }

                result.Client = client;
                result.Ports = ports;
                result.State = ResultState.Success;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
