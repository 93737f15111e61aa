using System;
using System.Net.NetworkInformation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Contains the result of the ping invocation.
    /// </summary>
    public class PingResult : ActionResult
    {
    }

    /// <summary>
    /// Implements installation of a ping recorder.
    /// </summary>
    public class PingInstallAction : SmartDeployment.Common.Entity.Action<PingResult>
    {
        /// <summary>
        /// Gets or sets the host name to be pinged.
        /// </summary>
        public string HostNameOrAddress { get; set; }

        /// <summary>
        ///  Gets or sets the timeout for the ping request (in milliseconds).
        /// </summary>
        public int PingTimeout { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns name="result">True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // Check if destination path is not null
                if (string.IsNullOrWhiteSpace(HostNameOrAddress))
                {
                    throw new ActionParameterException("Parameter: HostNameOrAddress");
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
        public override PingResult Execute()
        {
            PingResult result = base.Execute() ?? new PingResult();

            try
            {
                // A 32-byte random payload is sent with each echo request.
                byte[] buffer = new byte[32];
                new Random().NextBytes(buffer);
                // TTL 128 with fragmentation allowed.
                PingOptions options = new PingOptions(128, false);

                using (Ping ping = new Ping())
                {
                    // PingTimeout is in milliseconds and is not validated. Unset it is 0, and a
                    // negative value makes SendPingAsync throw ArgumentOutOfRangeException.
                    var request = ping.SendPingAsync(HostNameOrAddress, PingTimeout, buffer, options);

                    // call may fail in case of wrongly configured DNS
                    // but we don't want to fail the test because of that
                    try
                    {
                        // A failed send makes Wait throw. The exception is dropped because the
                        // task state is checked next.
                        request.Wait();
                    }
                    catch (Exception)
                    {
                        // ignore
                    }

                    // wait fault is likely to indicate wrong DNS users
                    // so we need to check it and return False in case of any failure
                    // however, sometime 'Wait' throws exception instead
                    if (request.IsFaulted || request.Result == null || request.Result.Status != IPStatus.Success)
                    {
                        // IsFaulted is tested first because reading Result on a faulted task would
                        // throw. Any non-Success status, such as TimedOut, gives Failure.
                        result.State = ResultState.Failure;
                        return result;
                    }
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
