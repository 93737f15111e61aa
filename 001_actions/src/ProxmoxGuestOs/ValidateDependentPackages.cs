/*
 * Checks over SSH that the host ComputerName has the open-iscsi, multipath-tools and jq packages
 * installed. Each check runs a shell command that echoes "yes" only if dpkg knows the package and
 * its binary is executable, and "no" otherwise. Missing names are collected into one string, and
 * the check throws with a resource message naming them. Every exception is rethrown as a plain
 * Exception with the original message. The connection is closed in all cases.
 */
using System;
using Renci.SshNet;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    public class ValidateDependentPackagesResult : ExecutivePrerequisiteResult
    {
    }

    public class ValidateDependentPackages : ExecutivePrerequisite<ValidateDependentPackagesResult>
    {
        public String UserName { get; set; }
        public String Password { get; set; }

        public override ValidateDependentPackagesResult Execute()
        {
            ValidateDependentPackagesResult result = base.Execute() ?? new ValidateDependentPackagesResult();

            String missingPackages = String.Empty;
            // The using block disposes the client after the finally block has disconnected it.
            using (SshClient client = new SshClient(ComputerName, UserName,Password))
            {
                try
                {
                    client.Connect();
                    if (!client.IsConnected)
                    {
                        throw new Exception(string.Format(Resources.SshclientNotConnected, ComputerName));
                    }
                    var Result =
                        ProxmoxSSH.RunSshCommand(client, "dpkg -s open-iscsi &> /dev/null && [ -x /sbin/iscsiadm ] && echo 'yes' || echo 'no'", "Validate whether 'open-isci' package is present or not", true);
                    // Output must be exactly "yes" plus a newline. Any other text, including extra
                    // output, counts the package as missing.
                    if (Result != "yes\n")
                        missingPackages = missingPackages + "|open-iscsi|";

                    var multipathPkgcmdOutput = ProxmoxSSH.RunSshCommand(client, "dpkg -s multipath-tools &> /dev/null && [ -x /sbin/multipath ] && echo 'yes' || echo 'no'", "Validate whether 'multipath-tools' package is present or not", true);

                    if (multipathPkgcmdOutput != "yes\n")
                        missingPackages = missingPackages + "|multipath-tools|";

                    var jqPkgcmdOutput = ProxmoxSSH.RunSshCommand(client, "dpkg -s jq &> /dev/null && [ -x /usr/bin/jq ] && echo 'yes' || echo 'no'", "Validate whether 'jq' package is present or not", true);
                    if (jqPkgcmdOutput != "yes\n")
                        missingPackages = missingPackages + "|jq|";
                    // Missing names are each wrapped in pipes, so open-iscsi and jq missing give
                    // "|open-iscsi||jq|".
                    if (missingPackages.Length != 0)
                    {
                        throw new Exception(string.Format(Resources.DependentPackagesNotFound, ComputerName, missingPackages));
                    }

                    result.State = ResultState.Success;

                }
                catch (Exception e)
                {
                    // Callers get a plain Exception holding only the message, whatever the
                    // original exception type was.
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Disconnect only when a connection exists, so a failed Connect does not
                    // trigger a second error here.
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                    }
                }
            }

            return result;
        }
    }
}
