using System;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Threading;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using System.ComponentModel.DataAnnotations;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class PairInstallAction : ExecutiveAction<PairInstallResult>
	{
		private readonly TimeSpan _interval = TimeSpan.FromSeconds(10);

		public PairInstallAction()
		{
			Timeout = TimeSpan.FromMinutes(5);
		}

		#region Public Properties

		[Required]
		public String Partner { get; set; }

		public Boolean DisableLogin { get; set; }

		public TimeSpan Timeout { get; set; }

		#endregion Public Properties

		public override Boolean ValidateParameters()
		{
			var result = base.ValidateParameters();

			try
			{
				if (String.IsNullOrWhiteSpace(Partner))
					throw new ActionParameterException("Parameter: Partner");
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}

		public override PairInstallResult Execute()
		{
			var result = base.Execute() ?? new PairInstallResult();

			try
			{
				EvveVex.Executive.IAsyncStorageServices service = ServiceProxy.Connect(ComputerName, Credential).StorageProxy.Service;

				// Resolve the name since it can be just the IP and in the cluster, when adding a storage node,
				// the name is resolved via DNS lookup.
				String hostName;
				try
				{
					IPHostEntry hostEntry = Dns.GetHostEntry(Partner);
					hostName = hostEntry.HostName;
				}
				catch (Exception)
				{
					hostName = Partner;
				}

				if (!IsInGroup())
				{
					var complete = false;

					// Execute the Add Server...
					service.EndAddServer(service.BeginAddServer(hostName, DisableLogin, null, null));
					var sw = Stopwatch.StartNew();
					do
					{
						if (IsInGroup())
						{
							complete = true;
							break;
						}

						Thread.Sleep((_interval < Timeout) ? _interval : Timeout);
					}
					while (sw.Elapsed < Timeout);

					if (!complete)
					{
						throw new TimeoutException();
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			// This action is always performed successful because the state of Pair can be controlled by another action.
			result.State = ResultState.PerformedSuccessful;
			return result;
		}

		private Boolean IsInGroup()
		{
			var check = new PairPrerequisite()
				{
					ComputerName = ComputerName,
					Credential = Credential,
					Partner = Partner
				};
			PairResult pairResult = check.Execute();
			return pairResult.State == ResultState.PerformedSuccessful;
		}
	}
}
