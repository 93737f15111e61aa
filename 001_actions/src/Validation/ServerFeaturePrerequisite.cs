/*
 * Asks the management service for the server components matching Feature, and validates only when
 * the lookup returns at least one component and all of them are installed.
 */
using System;
using System.Linq;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.ServerManager;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{

	public class ServerFeaturePrerequisiteResult: ManagementPrerequisiteResult
	{
	    public MSFT_ServerManagerServerComponent Feature { get; set; }
	}

	public class ServerFeaturePrerequisite: ManagementPrerequisite<ServerFeaturePrerequisiteResult>
	{
		public Integrations.Common.Management.ServerComponent Feature { get; set; }

		public override ServerFeaturePrerequisiteResult Execute()
		{
			var result = base.Execute() ?? new ServerFeaturePrerequisiteResult();
			try
			{
                var service = ManagementProxy.Connect(ComputerName, Credential);

				var features = service.FindServerComponents(Feature);

			    // A null or empty lookup leaves Feature unset on the result and State as it was on
			    // entry.
			    if (features != null && features.Length > 0)
                {
					// Reports the entry for Feature itself. It stays null if the lookup returned
					// only other components, and those can still validate the check.
					result.Feature = features.FirstOrDefault(f => f.Component == Feature);
                    if (features.All(f => f.InstallState == InstallState.Installed))
				    {
					    result.State = ResultState.Validated;
				    }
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
