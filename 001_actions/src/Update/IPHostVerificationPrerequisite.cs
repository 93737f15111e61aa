/*
 * Checks that name resolution for a server is consistent. It connects to ComputerName to read the
 * host's fully qualified name, then connects again using that name. The name reported by the
 * second session is compared with the one used to reach it. A mismatch sets State to Error, and a
 * failed second connection throws. The second session's name is stored in DeploymentId.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Engine.Common;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class IPHostVerificationPrerequisite : ExecutiveAction<ExecutiveActionResult>
    {
        /// <summary>
        /// Compares dot-separated labels case-insensitively, only up to the length of the shorter
        /// name. So srv1 and srv1.corp.local match, while srv1.corp and srv2.corp do not. A null or
        /// empty name on either side counts as a match.
        /// </summary>
        public static bool CheckIfHostNamesAreSame(string host1, string host2)
        {
            bool output = true;
            if (!string.IsNullOrEmpty(host1) && !string.IsNullOrEmpty(host2))
            {
                string[] host1_tokens = host1.Split('.');
                string[] host2_tokens = host2.Split('.');
                int minLength = Math.Min(host1_tokens.Length, host2_tokens.Length);
                for (int index = 0; index < minLength; index++)
                {
                    if (!string.Equals(host1_tokens[index], host2_tokens[index], StringComparison.OrdinalIgnoreCase))
                    {
                        output = false;
                        break;
                    }
                }
            }
            Log.Write($"CheckIfHostNamesAreSame: host1={host1} host2={host2} Output={output}");
            return output;
        }

        public override ExecutiveActionResult Execute()
        {
            ExecutiveActionResult result = base.Execute() ?? new ExecutiveActionResult();
            // First try to get the server using the Server Alias (usually the Server IP)
            string hostNameOrIp1 = new ConnectionPrerequisite
            {
                ComputerName = this.ComputerName,
                Credential = this.Credential
            }.Execute().SystemInfo.FullyQualifiedName;

            // Get the Host and Server names, we would need it to check the Resolution.
            ConnectionResult session1Info = new ConnectionPrerequisite
            {
                ComputerName = hostNameOrIp1,
                Credential = this.Credential
            }.Execute();

            // A failed second connection is reported by throwing, unlike a name mismatch, which
            // only sets State to Error.
            if (session1Info.State == ResultState.Successful)
            {
                var session1HostName = session1Info.SystemInfo.FullyQualifiedName;
                // DeploymentId holds the host name reported by the second session, not
                // ComputerName.
                result.DeploymentId = session1HostName;

                Log.Write($@"Initial Server : {ComputerName}. Connecting to host: {hostNameOrIp1}. Connected to host : {session1HostName}.");

                // Report an error when the resolution is not consistent
                if (!CheckIfHostNamesAreSame(hostNameOrIp1, session1HostName))
                {
                    result.State = ResultState.Error;
                }
                else
                {
                    result.State = ResultState.Successful;
                }

            }
            else
            {
                throw new Exception($@"IPHostVerificationPrerequisite : Could not connect using hostname : {hostNameOrIp1}");
            }

            return result;
        }
    }
}
