/*
 * Polls the storage agent until every name in PhysicalNameList matches, without regard to case,
 * the physical name of a server SCSI port whose status is Present. Each pass stores all ports, the
 * server ports and the names still missing on the result, so a failed check reports what was
 * absent on the last attempt.
 */
using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Threading;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Actions.Installation;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class PortPresentedResult: ExecutivePrerequisiteResult
    {
	    public EvveVex.Executive.ServerScsiPortData[] ActualPorts { get; set; }
	    public EvveVex.Executive.ScsiPortData[] AllPorts { get; set; }

	    public string[] MissingPorts { get; set; }
    }

    public class PortPresentedPrerequisite: ExecutivePrerequisite<PortPresentedResult>
	{
		public PortPresentedPrerequisite() : base()
		{
			// These defaults give up to 10 attempts with 9 waits of 30 seconds between them, about
			// four and a half minutes.
			RetryCount = 10;
			SleepSeconds = 30;
		}

	    public string[] PhysicalNameList { get; set; }

	    public int RetryCount { get; set; }

	    public int SleepSeconds { get; set; }

		public override bool ValidateParameters()
		{
			var retVal = base.ValidateParameters();
			try
			{
				// Rejects a null or empty list and any blank entry; the exception is logged and
				// rethrown.
				if (this.PhysicalNameList == null || this.PhysicalNameList.Length == 0 || this.PhysicalNameList.Any(string.IsNullOrWhiteSpace))
				{
				    throw new ActionParameterException("Parameter: PhysicalNameList");
				}
			}
			catch (Exception e)
			{
			    DeploymentLog.Write(e);
			    throw;
			}

			return retVal;
		}

		public override PortPresentedResult Execute()
		{
			var result = base.Execute() ?? new PortPresentedResult();
			try
			{
				var agent = ServiceProxy.Connect(ComputerName, Credential);

				// With a RetryCount of zero or less the loop never runs, leaving the port fields
				// null and State untouched.
				for (var i = 0; i < RetryCount; ++i)
				{
				    var ports = agent.StorageProxy.GetPorts();

				    result.AllPorts = ports;
					result.ActualPorts = ports.OfType<EvveVex.Executive.ServerScsiPortData>().ToArray();

					var actualPortList = result.ActualPorts.Where(p => p.PresenceStatus == EvveVex.Executive.PresenceStatus.Present).Select(p => p.PhysicalName);

					var missingPorts = PhysicalNameList.Where(port => !actualPortList.Any(p => p.Equals(port, StringComparison.OrdinalIgnoreCase))).ToArray();
				    result.MissingPorts = missingPorts;
				    if (missingPorts.Length == 0)
					{
						result.State = ResultState.Validated;
				        break;
					}

				    // There is no sleep after the last attempt, so the method returns as soon as
				    // the retries run out.
				    if (i + 1 < RetryCount)
				    {
                        Thread.Sleep(TimeSpan.FromSeconds(SleepSeconds));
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
