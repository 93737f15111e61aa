/*
 * Looks for a Hyper-V virtual machine on the target host whose display name matches Name, and
 * reports success when its configuration, snapshot and swap file roots all equal DataRoot. Name
 * and DataRoot must both be non-blank.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{

	public class VirtualMachineResult : RemotePrerequisiteResult
	{
		public string VirtualMachineId { get; set; }
	}

	/// <summary>
	///     Determines whether a Hyper-V virtual machine with the same display name and data root settings already exists.
	/// </summary>
	public class VirtualMachinePrerequisite : RemotePrerequisite<VirtualMachineResult>
	{
		#region Properties

		public string Name { get; set; }

		public string DataRoot { get; set; }

		#endregion Properties

		#region Methods

		public override bool ValidateParameters()
		{
			var res = base.ValidateParameters();
			try
			{
				if (string.IsNullOrWhiteSpace(Name))
				{
					throw new ActionParameterException("Parameter: Name");
				}

				if (string.IsNullOrWhiteSpace(DataRoot))
				{
					throw new ActionParameterException("Parameter: DataRoot");
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return res;
		}

		public override VirtualMachineResult Execute()
		{
			var result = base.Execute() ?? new VirtualMachineResult();

			var comparison = StringComparison.OrdinalIgnoreCase;
			try
			{
				var virtualizationHost = VirtualizationContext.Get(ComputerName, Credential);
				{
					// A null host skips the check, leaving no id and no Success.
					if (virtualizationHost != null)
					{
						var existingVms = virtualizationHost.VirtualMachines.Where(v => v.ElementName.Equals(Name, comparison)).ToList();
						// Only a single match is used; zero or several machines with the name
						// leave the result without an id or Success.
						if (existingVms.Count == 1)
						{
							var existingVm = existingVms[0];
							// The id is recorded even when the roots differ, so a caller can tell
							// a name clash from a matching machine.
							result.VirtualMachineId = existingVm.Name;

							// All comparisons ignore case, so D:\VMs and d:\vms count as equal.
							if (existingVm.ConfigurationRoot.Equals(DataRoot, comparison) &&
								existingVm.SnapshotRoot.Equals(DataRoot, comparison) &&
								existingVm.SwapFileRoot.Equals(DataRoot, comparison))
							{
								result.State = ResultState.Success;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}
		#endregion Methods
	}
}
