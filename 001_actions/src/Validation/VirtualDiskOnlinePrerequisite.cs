/*
 * Polls the target's storage service every 15 seconds until the virtual disk DiskId reports Online
 * or the wait time runs out; timing out leaves the result without Success, while a missing disk
 * throws.
 */
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{

	public class VirtualDiskOnlineResult : ExecutivePrerequisiteResult
	{
	}

	public class VirtualDiskOnlinePrerequisite : ExecutivePrerequisite<VirtualDiskOnlineResult>
	{
		#region Fields

		private const int DefaultTimeOut = 600000; // 10 minutes

		#endregion Fields

		#region Constructors

		public VirtualDiskOnlinePrerequisite()
		{
			// Timeout starts at 10 minutes, and ValidateParameters restores that value if it was
			// set to zero or less.
			Timeout = DefaultTimeOut;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		///     Gets or sets the time, in milliseconds, to wait for the virtual disk to come online.
		/// </summary>
		public int Timeout { get; set; }

		/// <summary>
		///     Gets or sets the identification of the virtual disk to check.
		/// </summary>
		public string DiskId { get; set; }

		#endregion Properties

		#region Methods

		public override bool ValidateParameters()
		{
			var res = base.ValidateParameters();
			try
			{
				if (string.IsNullOrWhiteSpace(DiskId))
				{
					throw new ActionParameterException("Parameter: DiskId");
				}

				if (Timeout <= 0)
				{
					Timeout = DefaultTimeOut;
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return res;
		}

		public override VirtualDiskOnlineResult Execute()
		{
			var result = base.Execute() ?? new VirtualDiskOnlineResult();

			try
			{
				var proxy = ServiceProxy.Connect(ComputerName, Credential);
				var start = DateTime.Now;
				do
				{
					// First throws if no disk has this id (compared case-insensitively), and the
					// catch below logs and rethrows that as a failure.
					var disk = proxy.StorageProxy.GetVirtualDisks().First(d => (d.Id.Equals(DiskId, StringComparison.OrdinalIgnoreCase)));
					if (disk.DiskStatus == VirtualDiskStatus.Online)
					{
						result.State = ResultState.Success;
						break;
					}
					// The loop allows Timeout plus one extra interval: with 600000 ms it checks at
					// about 0, 15, ..., 600 seconds, 41 checks, and stops once 615 seconds have
					// passed, plus time spent in the calls.
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(15));
				} while (DateTime.Now - start < (TimeSpan.FromMilliseconds(Timeout) + TimeSpan.FromSeconds(15)));
			}
			catch (Exception e)
			{
				DeploymentLog.Write(e);
				throw;
			}
			return result;
		}

		#endregion Methods
	}

}
