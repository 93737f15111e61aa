/*
 * Removes a VASA provider from vCenter's storage monitoring service by its uid. Execute lists all
 * registered providers, collects the uids of the VasaProviderInfo entries, and submits the
 * unregister task only when ProviderId is among them, compared case-insensitively. An unknown id
 * is not an error, and the result still passes. A task that runs past five minutes is cancelled
 * and raises a timeout, while a task ending in error raises an exception with the fault type and
 * message; both are logged and rethrown.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Vim;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class VimUnregisterVasaProviderActionResult : VimActionResult
    {
    }

    public class VimUnregisterVasaProviderAction : VimAction<VimUnregisterVasaProviderActionResult>
    {
        /// <summary>
        /// Wait limit for the unregister task in seconds, which is five minutes.
        /// </summary>
        private const int TaskTimeoutSec = 300;
        public string ProviderId { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                // The id is the only required input, and whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(ProviderId))
                {
                    throw new ActionParameterException("Parameter: ProviderId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }

        public override VimUnregisterVasaProviderActionResult Execute()
        {
            var result = base.Execute() ?? new VimUnregisterVasaProviderActionResult();
            try
            {
                using (var c = SmsProxy.Connect(ComputerName, Credential))
                {
                    var smgr = c.QueryStorageManager();

                    VimApi.ManagedObjectReference[] providerUids = c.QueryProvider(smgr);
                    var foundProviders = new System.Collections.Generic.List<string>();
                    foreach (VimApi.ManagedObjectReference smsProviderUid in providerUids)
                    {
                        VimApi.SmsProviderInfo info = c.QueryProviderInfo(smsProviderUid);
                        if (info is VimApi.VasaProviderInfo infoVasaProviderInfo)
                        {
                            var dcsInfo = infoVasaProviderInfo;
                            foundProviders.Add(dcsInfo.uid);
                        }
                    }

                    // When no registered provider matches, no unregister task is submitted and the
                    // action simply passes, so removing a provider that is already gone succeeds.
                    if (foundProviders.Any(p => string.Equals(p, ProviderId, StringComparison.OrdinalIgnoreCase)))
                    {
                        var task = c.UnregisterProvider(smgr, ProviderId);
                        VimApi.SmsTaskInfo info;
                        // info holds the final task state only when the wait returns true within
                        // TaskTimeoutSec.
                        if (!c.WaitSmsTask(task, TimeSpan.FromSeconds(TaskTimeoutSec), out info))
                        {
                            //cancel hanged task (it eventually times out and cancels anyway)
                            try
                            {
                                // A failing cancel is ignored, so the timeout below is what the
                                // caller sees.
                                c.VimProxyClient.Client.CancelTask(task);
                            }
                            catch { }

                            throw new TimeoutException(
                                string.Format(Properties.Resources.ProviderUnregistrationTimeout, TaskTimeoutSec));
                        }

                        // The fault type name and localized message are both null-tolerant, so an
                        // error task with no details still yields a message.
                        if (info.state.Equals("error", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(Properties.Resources.ProviderUnregistrationFailed + ". " +
                                                info.error?.fault?.GetType().Name + ": " + info.error?.localizedMessage + ".");
                        }
                    }

                    result.State = ResultState.Passed;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Passed;
            return result;
        }
    }
}
