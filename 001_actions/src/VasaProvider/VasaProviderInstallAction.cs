/*
 * Installs or updates the VASA provider by running its installer quietly with the password and
 * port as arguments. On the local machine it starts the installer as a process. For a remote
 * computer it copies the installer into a new folder on that computer's system drive, runs it
 * through a process action, and then deletes the copy. Execute relies on ValidateParameters having
 * replaced a non-positive TimeOut; a TimeOut of zero would make the local wait return at once.
 * Timeouts, non-zero exit codes and failed inner actions are logged and rethrown, and State
 * becomes Success only when no exception escapes.
 */
using System;
using System.Diagnostics;
using System.IO;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.VasaProvider {
    /// <summary>
    /// Represents a VASA Provider install result.
    /// </summary>
    public class VasaProviderInstallResult : RemoteActionResult {
        /// <summary>
        /// Gets or sets the installer return code.
        /// </summary>
        public UInt32 ReturnCode { get; set; }
    }

    /// <summary>
    /// Installs the EvveVex VASA Provider component.
    /// </summary>
    public class VasaProviderInstallAction : RemoteAction<VasaProviderInstallResult> {
        /// <summary>
        /// Gets or sets the installer.
        /// </summary>
        public String Installer { get; set; }

        /// <summary>
        /// Gets or sets the DCSVASA user password.
        /// </summary>
        public String DcsVasaPassword { get; set; }

        /// <summary>
        /// Gets or sets the DCSVASA provider site port.
        /// </summary>
        public UInt16 Port { get; set; }

        /// <summary>
        /// Gets or sets the time to wait for install to complete.
        /// </summary>
        public Int32 TimeOut { get; set; }

        /// <summary>
        /// Gets the flag whether the EvveVex VASA Provider component is being updated or not.
        /// </summary>
        public Boolean IsUpdate { get; set; }

        /// <summary>
        /// 1,800,000 milliseconds (30 minutes), in the unit that WaitForExit takes.
        /// </summary>
        private const Int32 DefaultTimeOut = 1800000;

        /// <summary>
        /// Validates action parameters. 
        /// </summary>
        /// <returns>Returns true if validation succeeds.</returns>
        /// <exception cref="ActionParameterException">The exception will thrown if non valid parameter is input.</exception>
        public override Boolean ValidateParameters() {
            var ret = base.ValidateParameters();
            try {

                // File.Exists returns false for a null, empty or missing path. The check runs on
                // this machine even for remote targets, because Distribute copies from this same
                // path.
                if(!File.Exists(Installer))
                    throw new ActionParameterException("Parameter: Installer");

                // Changes the property itself, so a TimeOut of 0 or -5 becomes 1800000 for Execute
                // and for the remote process action.
                if(TimeOut <= 0)
                    TimeOut = DefaultTimeOut;

                return ret;
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Installs the EvveVex VASA Provider component.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override VasaProviderInstallResult Execute() {
            var ret = base.Execute() ?? new VasaProviderInstallResult();
            try {
                var installer = Path.GetFullPath(Installer);
                // The update arguments are the install arguments without the /install switch.
                var args = IsUpdate ? GetUpdateArguments() : GetInstallArguments();

                if(IsLocal()) {
                    using(var process = Process.Start(installer, args)) {
                        // On timeout the process is killed on a best-effort basis. A failed kill
                        // is only logged, and the TimeoutException is still thrown.
                        if(!process.WaitForExit(TimeOut)) {
                            try { process.Kill(); } catch(Exception safe) { DeploymentLog.Write(safe); }
                            throw new TimeoutException();
                        }

                        // Because any non-zero exit code throws, ReturnCode is 0 whenever Execute
                        // returns.
                        if(process.ExitCode != 0) throw new ProcessExitCodeException(string.Format(Resources.InstallerExitCodeException, installer, process.ExitCode));

                        ret.ReturnCode = (UInt32)process.ExitCode;
                    }
                } else {
                    var remoteInstaller = Distribute();
                    var processAction = new ProcessInstallAction {
                        ComputerName = ComputerName,
                        Credential = Credential,
                        TimeOut = TimeOut,
                        CommandLine = remoteInstaller + " " + args,
                    };

                    try {
                        var processResult = processAction.Execute();
                        // A failed process action is reported separately from a non-zero installer
                        // exit code.
                        if(processResult.State != ResultState.Success) throw new InternalActionException(string.Format(Resources.InternalActionException, processAction.GetType().Name));
                        if(processResult.ReturnCode != 0) throw new ProcessExitCodeException(string.Format(Resources.InstallerExitCodeException, installer, processResult.ReturnCode));
                        ret.ReturnCode = processResult.ReturnCode;
                    } finally {
                        // Runs in finally so the copied installer is removed even when the install
                        // fails. A cleanup error is logged as a warning so it does not replace the
                        // original exception.
                        try { Clear(remoteInstaller); } catch(Exception safe) { DeploymentLog.Write(safe, LogEntryType.Warning); }
                    }
                }
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            ret.State = ResultState.Success;
            return ret;
        }

        private String GetInstallArguments() {
            // The password is wrapped in quotes so a value containing spaces stays a single
            // argument. The installer log goes to a fixed path under C:\Windows\Temp.
            return $@"PASSWORD=""{DcsVasaPassword}"" PORT={Port} /install /quiet /norestart /Log ""C:\Windows\Temp\EvveVex.Vasa.Provider.txt""";
        }
        
        private String GetUpdateArguments() {
            return $@"PASSWORD=""{DcsVasaPassword}"" PORT={Port} /quiet /norestart /Log ""C:\Windows\Temp\EvveVex.Vasa.Provider.txt""";
        }

        private String Distribute() {
            var systemInfoAction = new GetSystemInfoInstallAction {
                ComputerName = ComputerName,
                Credential = Credential,
            };
            var systemInfoResult = systemInfoAction.Execute();

            // For a SystemDrive of "C:" and an installer named setup.exe, this gives C:\<32 hex
            // digits>\setup.exe. Each run gets a new folder, and the "N" format leaves out the
            // hyphens.
            var installerDestinationPath = Path.Combine($@"{systemInfoResult.SystemDrive}{Path.DirectorySeparatorChar}", Guid.NewGuid().ToString("N"), Path.GetFileName(Installer) ?? "");

            var distributeAction = new DistributeFileInstallAction {
                ComputerName = ComputerName,
                Credential = Credential,
                SourcePath = Installer,
                DestinationPath = installerDestinationPath,
                SkipIfExists = false,
                Overwrite = true,
            };
            distributeAction.Execute(); 

            return installerDestinationPath;
        }

        /// <summary>
        /// DeleteDirectoryIfEmpty also removes the per-run folder that Distribute created.
        /// </summary>
        private void Clear(String path) {
            var deleteFileAction = new DeleteFileInstallAction {
                ComputerName = ComputerName,
                Credential = Credential,
                DeleteDirectoryIfEmpty = true,
                Path = path,
            };
            deleteFileAction.Execute();
        }
    }
}
