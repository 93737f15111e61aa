using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
	/// <summary>
	///     Provides Hyper-V bandwidth port feature result information.
	/// </summary>
	public class AddHypervBandwidthPortFeatureResult : ManagementActionResult
	{
		/// <summary>
		///     Gets or sets networking connection identifier.
		/// </summary>
		public string ConnectionId { get; set; }
	}
}
