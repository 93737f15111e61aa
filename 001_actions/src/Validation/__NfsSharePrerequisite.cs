using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// NFS result type used as the generic argument below. It adds nothing to ShareResult.
	/// </summary>
	public class NfsShareResult : ShareResult { }
	/// <summary>
	/// Validation action that verifies if a given Guest has a certain NFS share mapped or mountable.
	/// </summary>
	public abstract class __NfsSharePrerequisite : SharePrerequisite<NfsShareResult> { }
}
