/*
 * Asks a VASA provider's HTTPS configuration endpoint which nodes it is synchronised with, and
 * returns their host names. Execute builds the syncnode URL from ComputerName and Port, adds a
 * certificate validation callback for the duration of the request, performs a blocking GET, and
 * extracts hosts with a regex tied to the same port. The callback is removed in a finally block
 * whether the request succeeds or throws. Any failure is logged and rethrown, so the result is
 * marked Passed only after a successful parse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Net.Http;

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.VasaProvider
{
    /// <summary>
    /// Carries the host names parsed from the provider's ExistingNode entries; the array is empty
    /// when none match.
    /// </summary>
    public class IsSyncPossibleResult : RemotePrerequisiteResult
    {
        public string[] NodeNames { get; set; }
    }

    public class IsSyncPossiblePrerequisite : RemotePrerequisite<IsSyncPossibleResult>
    {
        public ushort Port { get; set; }

        public override IsSyncPossibleResult Execute()
        {
            var result = base.Execute() ?? new IsSyncPossibleResult();
            try
            {
                var url = string.Format("https://{0}:{1}/dcsvasa/config/syncnode", ComputerName, Port);

                var target = new Uri(url);
                // Accepts a certificate that passes normal validation, or else one presented for a
                // request whose host and port equal the target URL's, compared case-insensitively.
                // A sender that is not an HttpWebRequest passes only on a clean validation.
                RemoteCertificateValidationCallback callback = (sender, cert, chain, sslPolicyErrors) =>
                {
                    var request = sender as HttpWebRequest;
                    return sslPolicyErrors == SslPolicyErrors.None
                        || (request != null && Uri.Compare(request.RequestUri, target, UriComponents.HostAndPort, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);
                };
                // ServicePointManager holds one static callback for the whole process, so this one
                // is combined with += and taken out again in the finally below rather than
                // replacing what is already registered.
                ServicePointManager.ServerCertificateValidationCallback += callback;

                try
                {
                using (var client = new HttpClient())
                {
                    // Blocks on the async call through .Result; a non-success HTTP status throws
                    // here and skips the parse.
                    var resp = client.GetAsync(url).Result;
                    resp.EnsureSuccessStatusCode();

                    string body = resp.Content.ReadAsStringAsync().Result;

                    var r = new Regex(string.Format("<ExistingNode>https://(.+?):{0}", Port), RegexOptions.IgnoreCase);

                    var list = new List<string>();
                    foreach (Match m in r.Matches(body))
                    {
                        list.Add(m.Groups[1].Value);
                    }

                    result.NodeNames = list.ToArray();

                }
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback -= callback;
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
