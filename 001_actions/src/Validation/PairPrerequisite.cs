/*
 * Checks whether the target server already lists a named partner among its servers.
 * ValidateParameters requires a non-blank Partner. Execute fetches the server list through the
 * storage proxy, resolves Partner by DNS to a host name and addresses, and treats the pair as
 * present when any server matches the host name or shares an address. All server host names are
 * reported regardless of the outcome.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Net;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the pair result.
    /// </summary>
    public class PairResult : ExecutivePrerequisiteResult
    {
        /// <summary>
        /// Gets or sets the list of actual hosts which are in partnership with the current server.
        /// </summary>
        public string[] ActualPartnerList { get; set; }
    }

    /// <summary>
    /// Defines the pair prerequisite.
    /// </summary>
    public class PairPrerequisite : ExecutivePrerequisite<PairResult>
    {
        /// <summary>
        /// Gets or sets the name of the partner server to check whether this server is already paired with this server.
        /// </summary>
        public string Partner { get; set; }

        public override bool ValidateParameters()
        {
            bool rtnValid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.Partner))
                {
                    throw new ActionParameterException(@"Parameter: Partner");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return rtnValid;
        }

        public override PairResult Execute()
        {
            PairResult result = base.Execute() ?? new PairResult();

            try
            {
                // These are the servers known to the target's storage service; the partner is
                // sought among them.
                var servers = ServiceProxy.Connect(this.ComputerName, this.Credential).StorageProxy.GetServers();

                string partnerHostName;
                var partnerIpAddresses = new List<IPAddress>();

                try
                {
                    // GetHostEntry may return a fully qualified name, e.g. "node2" resolving to
                    // "node2.corp.local"; a server listed just as "node2" then misses the name
                    // test and can still match by address.
                    var entry = Dns.GetHostEntry(this.Partner);
                    partnerHostName = entry.HostName;
                    partnerIpAddresses = entry.AddressList.ToList();
                }
                catch (Exception ex)
                {
                    partnerHostName = this.Partner;
                    IPAddress address;
                    if (IPAddress.TryParse(this.Partner, out address))
                        partnerIpAddresses.Add(address);

                    // The DNS failure is logged but not rethrown, so the check goes on with the
                    // fallback values.
                    DeploymentLog.Write(ex);
                }

                bool isPaired = false;

                foreach (var server in servers)
                {
                    if (server.HostName.Equals(partnerHostName, StringComparison.OrdinalIgnoreCase))
                    {
                        isPaired = true;
                    }
                    else
                    {
                        // Parse throws on a malformed address string, which ends the whole check
                        // through the outer catch. The join holds any server address equal to a
                        // partner address.
                        isPaired = server.IpAddresses.Select(IPAddress.Parse).Join(partnerIpAddresses, t => t, l => l, (t, l) => t).Any();
                    }

                    // The first matching server ends the search; without the break a later
                    // non-matching server would reset isPaired.
                    if (isPaired)
                        break;
                }

                // Filled even when no pair is found, so callers can show which partners exist.
                result.ActualPartnerList = servers.Select(s => s.HostName).ToArray();

                if (isPaired)
                    result.State = ResultState.Ok;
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
