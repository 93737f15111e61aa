using System;
using System.Net;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Contains the result of the DNS installation/query.
    /// </summary>
    public class DnsResult : ActionResult
    {
    }

    /// <summary>
    /// Implements installation of DNS server.
    /// </summary>
    public class DnsInstallAction : SmartDeployment.Common.Entity.Action<DnsResult>
    {
        /// <summary>
        /// Gets or sets the host name to be queried to determine whether the DNS is available.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns name="result">True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            // Only a blank HostName is rejected. A name that does not resolve is reported by
            // Execute as Failure.
            bool result = base.ValidateParameters();

            try
            {
                // Check if destination path is not null
                if (string.IsNullOrWhiteSpace(HostName))
                {
                    throw new ActionParameterException("Parameter: HostName");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <returns name="result">Result of the action execution.</returns>
        public override DnsResult Execute()
        {
            DnsResult result = base.Execute() ?? new DnsResult();

            try
            {
                // The lookup is started without awaiting, so its outcome can be inspected below
                // instead of thrown.
                var request = Dns.GetHostEntryAsync(HostName);

                // call may fail in case of wrongly configured DNS
                // but we don't want to fail the test because of that
                try
                {
                    // A failed lookup makes Wait throw. The exception is dropped because the task
                    // state is checked next.
                    request.Wait();
                }
                catch (Exception)
                {
                    // ignore
                }

                // wait fault is likely to indicate wrong DNS users
                // so we need to check it and return False in case of any failure
                // however, sometime 'Wait' throws exception instead
                if (request.IsFaulted || request.Result?.AddressList == null ||
                    request.Result.AddressList.Length == 0)
                {
                    // IsFaulted is tested first because reading Result on a faulted task would
                    // throw. A fault, a null result or an empty address list all give Failure.
                    result.State = ResultState.Failure;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Only errors outside the guarded wait reach here; they are logged and propagated.
                DeploymentLog.Write(ex);
                throw;
            }

            // all tests passed - return success state
            result.State = ResultState.Success;
            return result;
        }
    }
}
