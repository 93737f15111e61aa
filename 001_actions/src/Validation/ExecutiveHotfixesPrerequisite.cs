/*
 * Checks that a remote machine has the hotfix tied to its Msiscsi.sys driver file by handing a
 * rule set to HotfixesPrerequisite. The static rule table gives, per Windows version, the file
 * revisions that go with a KB. PrepareRules first asks the remote machine for its Windows
 * directory and rewrites each rule's file name to a path under that machine's drivers folder,
 * mapped through ToAdminShare. The inner check's State and missing KB names are copied into this
 * result.
 */
using System;
using System.IO;
using System.Linq;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ExecutiveHotfixesResult : HotfixesResult, IRemotePrerequisiteResult, IRemoteActionResult
    {
    }

    public class ExecutiveHotfixesPrerequisite : RemotePrerequisite<ExecutiveHotfixesResult>
    {
        /// <summary>
        /// Each rule maps a Windows version, such as 6.3.9600, to the accepted revision numbers of
        /// the file. FileName holds only the bare file name here and is made into a full path per
        /// machine in PrepareRules.
        /// </summary>
        private static readonly HotfixValidationRule[] Rules = new[]
        {
            new HotfixValidationRule
            {
                FileName = "Msiscsi.sys",
                KbName = "KB3102997",
                Revisions = new[]
                {
                    new { Version = new Version(6, 2, 9200),
                        Value = new [] {  21687 } },

                    new { Version = new Version(6, 3, 9600),
                        Value = new [] { 18_123 } }
                }.ToDictionary(d => d.Version, d => d.Value),
            },
        };

        /// <summary>
        /// Exposes the KB names of all rules; the table holds one rule.
        /// </summary>
        public static string[] Hotfixes =>
            Rules.Select(r => r.KbName).ToArray();

        public override ExecutiveHotfixesResult Execute()
        {
            var res = base.Execute() ?? new ExecutiveHotfixesResult();

            try
            {
                var rules = PrepareRules();
                // ComputerName is not passed on: the remote machine is reached only through the
                // rewritten file paths, which are read with Credential.
                var validationPrerequ = new HotfixesPrerequisite
                {
                    Rules = rules,
                    Credential = Credential
                };
                var hotfxRes = validationPrerequ.Execute();
                res.State = hotfxRes.State;
                res.MissingHotfixes = hotfxRes.MissingHotfixes;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return res;
        }

        private HotfixValidationRule[] PrepareRules()
        {
            var winInfoPrerequ = new GetSystemInfoInstallAction()
            {
                ComputerName = this.ComputerName,
                Credential = this.Credential,
            };
            var winInfoRes = winInfoPrerequ.Execute();
            // For example, a Windows directory of C:\Windows gives C:\Windows\system32\drivers,
            // which ToAdminShare then maps for ComputerName; its LocalPath is the directory string
            // used in the rules.
            string drivers = Path.Combine(winInfoRes.WindowsDirectory, @"system32\drivers");

            var driversUri = new Uri(drivers, UriKind.Absolute);
            string localPath = driversUri.ToAdminShare(ComputerName).LocalPath;

            // New rule objects are built so the static table keeps its bare file names across
            // calls.
            return Rules.Select(r => new HotfixValidationRule
            {
                FileName = Path.Combine(localPath, r.FileName),
                KbName = r.KbName,
                Revisions = r.Revisions,
            }).ToArray();
        }
    }
}
