/*
 * Runs a vCenter plugin installer with a fixed argument and reports its exit code and whether a
 * reboot is needed. When the target is the local machine, the installer is started directly and
 * waited on. Otherwise it is copied to a new folder on the remote system drive, run through
 * ProcessInstallAction, and removed afterwards. Exit codes 0 and 3010 both count as success, with
 * 3010 also setting RebootRequired; any other code, a timeout or a failed inner action is logged
 * and thrown. The result is marked Passed only when no exception escapes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Properties;


namespace EvveVex.SmartDeployment.Actions.vCenterPlugin
{
    public class VCPInstallResult : RemoteActionResult
    {
        /// <summary>
        /// Raw installer exit code, which is 0 or 3010 on a successful run.
        /// </summary>
        public uint ReturnCode { get; set; }

        public bool RebootRequired { get; set; }
    }

    public class VCPInstallAction : RemoteAction<VCPInstallResult>
    {
        private const int DefaultTimeOut = 10 * 60 * 1000; // 10 minutes
        /// <summary>
        /// Exit code that is treated as success but also signals a pending reboot; it is protected,
        /// so derived actions can see it.
        /// </summary>
        protected const int RebootRequiredReturnCode = 3010;

        public string Installer { get; set; }

        public int TimeOut { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            // parameters validation implementation
            try
            {
                // The installer must exist on the machine running this action, because it is the
                // source for both the local start and the remote copy.
                if (!File.Exists(Installer))
                {
                    throw new ActionParameterException("Parameter: Installer");
                }
                if (TimeOut <= 0)
                {
                    // TimeOut is in milliseconds; a zero or negative value becomes 10 minutes, and
                    // the value is also handed to the remote ProcessInstallAction.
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

        public override VCPInstallResult Execute()
        {
            var result = base.Execute() ?? new VCPInstallResult();
            try
            {
                // Absolute path used both to start the local installer and in exit-code error
                // messages.
                string installerPath = Path.GetFullPath(Installer);

                string installArguments = GetInstallArguments();

                if (IsLocal())
                {
                    // local installation on the site control installer executed by Smart Deployment

                    using (var process = Process.Start(installerPath, installArguments))
                    {
                        // WaitForExit takes milliseconds. On timeout the process is killed, a kill
                        // failure is only logged, and a TimeoutException is thrown either way.
                        if (!process.WaitForExit(TimeOut))
                        {
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception ex)
                            {
                                DeploymentLog.Write(ex);
                            }
                            throw new TimeoutException();
                        }

                        // For example, exit 3010 passes with RebootRequired set, exit 0 passes
                        // with no reboot, and exit 1 throws ProcessExitCodeException.
                        if (process.ExitCode != 0 && process.ExitCode != RebootRequiredReturnCode)
                        {
                            throw new ProcessExitCodeException(string.Format(Resources.InstallerExitCodeException, installerPath,
                                                                          process.ExitCode));
                        }

                        result.ReturnCode = (uint)process.ExitCode;

                        if (process.ExitCode == RebootRequiredReturnCode)
                        {
                            result.RebootRequired = true;
                        }
                    }
                }
                else
                {
                    // remote installation on the console's host
                    string embeddedInstallerPath = Distribute();                    
                    // ThrowIfReturnNotNull is set to false, and the return code is checked here
                    // instead, applying the same 0/3010 rule as the local branch.
                    var command = new ProcessInstallAction { ComputerName = ComputerName, Credential = Credential, TimeOut = TimeOut, ThrowIfReturnNotNull = false,
                        CommandLine = embeddedInstallerPath + " " + installArguments};

                    try
                    {
                        var processInstallActionResult = command.Execute();
                        // A non-Passed inner result becomes an InternalActionException that names
                        // ProcessInstallAction.
                        if (processInstallActionResult.State != ResultState.Passed)
                        {
                            throw new InternalActionException(string.Format(Resources.InternalActionException,
                                                                            command.GetType().Name));
                        }

                        if (processInstallActionResult.ReturnCode != 0 && processInstallActionResult.ReturnCode != RebootRequiredReturnCode)
                        {
                            // The message names the local installer path, not the copied remote
                            // path.
                            throw new ProcessExitCodeException(string.Format(Resources.InstallerExitCodeException, installerPath,
                                                                          processInstallActionResult.ReturnCode));
                        }

                        result.ReturnCode = processInstallActionResult.ReturnCode;
                        if (processInstallActionResult.ReturnCode == RebootRequiredReturnCode)
                        {
                            result.RebootRequired = true;
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Cleanup runs even after a failed install; a cleanup error is only
                            // logged as a warning, so it never replaces the install's own outcome.
                            Clear(embeddedInstallerPath);
                        }
                        catch (Exception ex)
                        {
                            DeploymentLog.Write(ex, LogEntryType.Warning);
                        }
                    }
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

        private string GetInstallArguments()
        {
            // Every run passes this single fixed argument string to the installer.
            return "\\Scripted";
        }

        private string Distribute()
        {
            // Asks the remote host for its system drive, so the copy lands on that drive.
            var systemDrive = new GetSystemInfoInstallAction {ComputerName = ComputerName, Credential = Credential}
                                        .Execute().SystemDrive;

            // A fresh GUID folder in N format (32 hex digits) under the drive root keeps each
            // run's copy separate. For example, drive C: and installer setup.exe give C:\<32 hex
            // digits>\setup.exe.
            var path = Path.Combine(systemDrive + Path.DirectorySeparatorChar,
                                       Guid.NewGuid().ToString("N"), Path.GetFileName(Installer) ?? "");

            // Overwrite is on and SkipIfExists is off, so an existing file at the path is
            // replaced.
            new DistributeFileInstallAction { ComputerName = ComputerName, Credential = Credential, 
                SourcePath = Installer, DestinationPath = path, SkipIfExists = false, Overwrite = true}.Execute();

            return path;
        }

        private void Clear(string path)
        {
            // DeleteDirectoryIfEmpty also removes the GUID folder once the installer file is gone.
            new DeleteFileInstallAction { ComputerName = ComputerName, Credential = Credential, DeleteDirectoryIfEmpty = true,
                Path = path }.Execute();
        }
    }
}
