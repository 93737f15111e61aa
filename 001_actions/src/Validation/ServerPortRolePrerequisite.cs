/*
 * Checks that the server port with PhysicalName has exactly the role given in PortRole, using the
 * port lookup from ServerPortInstallAction.
 */
using System;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class ServerPortRoleResult: ExecutivePrerequisiteResult
	{
	}


	public class ServerPortRolePrerequisite: ExecutivePrerequisite<ServerPortRoleResult>
	{
		public string PhysicalName { get; set; }

		public PortRole PortRole { get; set; }

		public override bool ValidateParameters()
		{
			var retVal = base.ValidateParameters();
			try
			{
				// A null or blank PhysicalName is rejected; PortRole needs no check because any
				// enum value can be compared.
				if (string.IsNullOrWhiteSpace(this.PhysicalName))
				{
				    throw new ActionParameterException("Parameter: PhysicalName");
				}
			}
			catch (Exception e)
			{
			    DeploymentLog.Write(e);
			    throw;
			}

			return retVal;
		}

		public override ServerPortRoleResult Execute()
		{
			var result = base.Execute() ?? new ServerPortRoleResult();
			try
			{
				var agent = ServiceProxy.Connect(ComputerName, Credential);

			    var port = ServerPortInstallAction<ServerPortInstallResult>.GetPort(agent, PhysicalName);
				// This is an equality test, not a flag test, so a port whose role holds PortRole
				// plus other bits does not validate.
				if (port.ServerPortProperties.Role == PortRole)
				{
					result.State = ResultState.Validated;
				}
			}
			catch (Exception exc)
			{
				DeploymentLog.Write(exc);
				throw;
			}

			return result;
		}
	}

}
