/*
 * Runs a PowerShell script bundled in the scripts folder next to this assembly, passing named and
 * switch parameters, and passes when the process returns 0. For a remote target, the script is
 * first copied to a fixed temp folder there and deleted afterwards in a finally block; locally it
 * runs in place. The command is built as a PowerShell call expression with single-quoted
 * arguments. It is then Base64-encoded as UTF-16 for -EncodedCommand, so the command line carries
 * no raw script text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Actions.Installation;

namespace EvveVex.SmartDeployment.Actions.vCenterPlugin
{
    public class VCPSetNameResult : RemoteActionResult
    {
        public uint ReturnCode { get; set; }
    }

    public class VCPSetNameAction : RemoteAction<VCPSetNameResult>
    {
        private const int DefaultTimeOut = 10 * 60 * 1000; // 10 minutes
        /// <summary>
        /// File name, relative to the scripts folder beside the executing assembly.
        /// </summary>
        public string ScriptName { get; set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// Fixed remote folder that receives the copied script, which is deleted from there
        /// afterwards.
        /// </summary>
        private const string EmbeddedInstallPath = @"C:\Windows\Temp";

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            // parameters validation implementation
            try
            {
                // Existence is checked against the local copy, which is the source for both local
                // runs and remote distribution.
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"scripts", ScriptName);
                if (!File.Exists(path))
                {
                    throw new ActionParameterException("Parameter: ScriptName");
                }
                if (TimeOut <= 0)
                {
                    // TimeOut is in milliseconds; a zero or negative value becomes 10 minutes.
                    TimeOut = DefaultTimeOut;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override VCPSetNameResult Execute()
        {
            var result = base.Execute() ?? new VCPSetNameResult();

            try
            {
                string path;
                if (!IsLocal())
                {
                    path = EmbeddedInstallPath;
                    
                    new DistributeFileInstallAction
                    {
                        ComputerName = ComputerName,
                        Credential = Credential,
                        SourcePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            @"scripts", ScriptName),
                        DestinationPath = Path.Combine(path, ScriptName),
                        SkipIfExists = false,
                        Overwrite = true
                    }.Execute();
                }
                else
                {
                    // Locally, the script runs from the assembly's scripts folder without being
                    // copied.
                    path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "scripts");
                }

                // The call operator & runs the quoted script path. For example, script set.ps1 in
                // C:\Windows\Temp gives text that starts with & 'C:\Windows\Temp\set.ps1'.
                var script = "& '" + QuoteLiteral(path + @"\" + ScriptName) + "' ";

                foreach (var p in Parameters)
                {
                    // Each dictionary entry becomes -Key 'Value'. Keys are inserted unquoted,
                    // while values are single-quoted with embedded quotes doubled; for example,
                    // Label=it's gives -Label 'it''s'.
                    script += " -" + p.Key + " '" + QuoteLiteral(p.Value) + "' ";
                }

                foreach (var p in SwitchParameters)
                {
                    // Switches are appended as bare -Name flags with no value.
                    script += " -" + p + " ";
                }

                // -EncodedCommand expects Base64 of UTF-16LE text, which is what Encoding.Unicode
                // produces.
                var commandLine = "powershell.exe -ExecutionPolicy Bypass -EncodedCommand " +
                                  Convert.ToBase64String(Encoding.Unicode.GetBytes(script));

                var command = new ProcessInstallAction
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    CommandLine = commandLine
                };
                var r = command.Execute();

                // Any nonzero return leaves the base result state unchanged rather than throwing.
                if (r.ReturnCode == 0)
                {
                    result.State = ResultState.Passed;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            finally
            {
                // remove script
                if(!IsLocal())
                {
                    // Cleanup failures are swallowed, so they never replace the script's outcome
                    // or an exception that is already propagating.
                    try
                    {
                        var deleteAction = new DeleteFileInstallAction
                        {
                            ComputerName = ComputerName,
                            Credential = Credential,
                            Path = Path.Combine(EmbeddedInstallPath, ScriptName),
                            DeleteDirectoryIfEmpty = false
                        };
                        deleteAction.Execute();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        private static string QuoteLiteral(string value)
        {
            // Null becomes empty, and doubling single quotes is how PowerShell escapes them inside
            // a single-quoted literal.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Named script arguments, each emitted as -Key 'Value' in the command built by Execute.
        /// </summary>
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public List<string> SwitchParameters = new List<string>();
    }
}
