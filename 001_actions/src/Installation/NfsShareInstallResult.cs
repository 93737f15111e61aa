/*
 * Ties the NFS share result type to an abstract ShareInstallAction base.
 */
namespace EvveVex.SmartDeployment.Actions.Installation {
	public class NfsShareInstallResult : ShareInstallResult { }

	public abstract class __NfsShareInstallAction : ShareInstallAction<NfsShareInstallResult> { }
}
