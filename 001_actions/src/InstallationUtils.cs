using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions
{
	/// <summary>
	/// Both codes mean the install succeeded; 3010 also asks for a restart.
	/// </summary>
	public class MsiReturnCodes
	{
		/// <summary>
		/// MSIEXEC Success status code.
		/// </summary>
		public const int Success = 0;

		/// <summary>
		/// MSIEXEC Reboot Required status code.
		/// </summary>
		public const int SuccessRebootRequired = 3010;
	}
}
