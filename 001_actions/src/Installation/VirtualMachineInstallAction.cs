/*
 * Creates a new virtual machine on the host ComputerName. Name and DataRoot are required, and
 * SubType is passed through as given. Execute does not overwrite: it throws DeploymentException
 * when a machine on the host already has that element name, ignoring case. Otherwise
 * DefineVirtualSystem creates it, and the new machine's Name goes into VirtualMachineId.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {

	public class VirtualMachineInstallResult : RemoteActionResult {
		/// <summary>
		/// Virtual machine name
		/// </summary>
		public string VirtualMachineId { get; set; }
	}

	public class VirtualMachineInstallAction : RemoteAction<VirtualMachineInstallResult> {
		public string Name { get; set; }

		public string DataRoot { get; set; }

		public string SubType { get; set; }

		public override bool ValidateParameters() {
			bool result = base.ValidateParameters();
			try {
				if(String.IsNullOrWhiteSpace(this.Name)) {
					throw new ActionParameterException("Parameter: Name");
				}
				if(String.IsNullOrWhiteSpace(this.DataRoot)) {
					throw new ActionParameterException("Parameter: DataRoot");
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}
			return result;
		}

		public override VirtualMachineInstallResult Execute() {
			VirtualMachineInstallResult result = base.Execute() ?? new VirtualMachineInstallResult();
			var comparison = StringComparison.OrdinalIgnoreCase;
			try {
				var virtualHost = VirtualizationContext.Get(this.ComputerName, this.Credential);
				if(virtualHost == null) {
					// A null context from VirtualizationContext.Get becomes a
					// NullReferenceException, which is logged and rethrown.
					throw new NullReferenceException();
				}
				// Matching uses ElementName, while the id stored below comes from the defined
				// machine's Name property.
				VirtualMachine existsVirtualMachine = virtualHost.VirtualMachines.FirstOrDefault(v => v.ElementName.Equals(this.Name, comparison));
				if(existsVirtualMachine != null) {
					throw new DeploymentException(String.Format(EvveVex.SmartDeployment.Actions.Properties.Resources.VmAlreadyExists, this.Name));
				}
				var machine = VirtualizationContext.DefineVirtualSystem(this.ComputerName, this.Credential, this.Name, this.DataRoot, this.SubType);
				result.VirtualMachineId = machine.Name;
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}
			result.State = Common.Entity.ResultState.Completed;
			return result;
		}
	}
}
