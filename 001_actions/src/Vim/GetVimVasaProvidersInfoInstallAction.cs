/*
 * Lists the VASA providers registered with a vCenter storage monitoring service whose namespace is
 * EvveVex, as simplified records. Execute connects through SmsProxy, queries the storage manager
 * and its provider references, then fetches each provider's info and keeps only VasaProviderInfo
 * entries in that namespace. For each one, the host is cut from the provider URL and an active
 * flag is derived from its related storage arrays. Errors are logged and rethrown, and the
 * connection is disposed on both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Vim;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class GetVimVasaProvidersInfoInstallAction : VimAction<GetVimVasaProvidersInfoInstallResult>
    {
        private const string VasaNamespace = "EvveVex";
        private const string HostPattern = @"https://(.+?):\d+/dcsvasa";

        public override GetVimVasaProvidersInfoInstallResult Execute()
        {
            var result = base.Execute() ?? new GetVimVasaProvidersInfoInstallResult();
            try
            {
                using (var c = SmsProxy.Connect(ComputerName, Credential))
                {
                    var storageManager = c.QueryStorageManager();

                    VimApi.ManagedObjectReference[] providerUids = c.QueryProvider(storageManager);

                    List<VasaProviderInfoSimple> list = new List<VasaProviderInfoSimple>();
                    foreach (VimApi.ManagedObjectReference smsProviderUid in providerUids)
                    {
                        VimApi.SmsProviderInfo info = c.QueryProviderInfo(smsProviderUid);
                        if (info is VimApi.VasaProviderInfo infoVasaProviderInfo)
                        {

                            // The namespace match is case-insensitive, so providers registered
                            // under other letter casing are still included.
                            if (string.Equals(infoVasaProviderInfo.@namespace, VasaNamespace, StringComparison.OrdinalIgnoreCase))
                            {
                                var r = new Regex(HostPattern, RegexOptions.IgnoreCase);
                                var m = r.Match(infoVasaProviderInfo.url);

                                // A URL that does not fit HostPattern yields the literal host
                                // "undefined" instead of failing the action.
                                string userNameFromUSerName = m.Success ? m.Groups[1].Value : "undefined";

                                // ActiveStatus is true only when at least one related storage
                                // array is active; a null or empty array list gives false.
                                list.Add(new VasaProviderInfoSimple()
                                {
                                    ProviderId = info.uid,
                                    ActiveStatus =
                                        infoVasaProviderInfo.relatedStorageArray != null &&
                                        infoVasaProviderInfo.relatedStorageArray.Any(a => a.active),
                                    VasaVersion = infoVasaProviderInfo.vasaVersion,
                                    Host = userNameFromUSerName
                                });
                            }
                        }
                    }

                    // The result is an empty array, not null, when no provider matches.
                    result.VasaProviders = list.ToArray();

                    result.State = ResultState.Passed;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }
    }
}
