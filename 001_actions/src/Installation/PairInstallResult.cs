using System.Management;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class PairInstallResult : ExecutiveActionResult
	{
	}
}
