/*
 * Runs the product installer on ComputerName and reports its exit code, marking a reboot as needed
 * when the code is 3010. ValidateParameters checks that the installer exists and that ProductType
 * is set, and it supplies the default TimeOut. Execute first probes the target through
 * ExecutivePrerequisite and refuses to install over an existing copy unless UpdateMode is set. It
 * then builds the backslash switches in GetArguments. A local target runs the installer directly
 * and waits for it. For a remote target, Distribute copies the installer and any matching
 * components into a new GUID folder over an administrative share. ProcessInstallAction then runs
 * it there, and afterwards the folder is deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Runs Executive installer
    /// </summary>
    public class ExecutiveInstallAction : RemoteAction<ExecutiveInstallResult>
    {
        /// <summary>
        /// Default wait in milliseconds: 30 * 60 * 1000 = 1,800,000, which is 30 minutes.
        /// </summary>
        protected const int DefaultTimeOut = 30 * 60 * 1000;
        /// <summary>
        /// Exit code accepted as success that also sets RebootRequired on the result.
        /// </summary>
        protected const int RebootRequiredReturnCode = 3010;

        public ExecutiveInstallAction()
        {
            // By default any exit code other than 0 or 3010 raises ProcessExitCodeException;
            // clearing this only records the code.
            ThrowIfReturnNotNull = true;
        }

        /// <summary>
        /// Installer file path
        /// </summary>
        public string Installer { get; set; }

        /// <summary>
        /// Product to install
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Perform install with graphical interface
        /// </summary>
        public bool FullUI { get; set; }

        /// <summary>
        /// Install server only
        /// </summary>
        public bool ServerOnly { get; set; }

        /// <summary>
        /// Install console only
        /// </summary>
        public bool ConsoleOnly { get; set; }

        /// <summary>
        /// Install cmdlets/SDK only
        /// </summary>
        public bool CmdletsOnly { get; set; }

        /// <summary>
        /// Upgrade only
        /// </summary>
        public bool UpdateMode { get; set; }

        /// <summary>
        /// Raise exception if return code is not null
        /// </summary>
        public bool ThrowIfReturnNotNull { get; set; }

        /// <summary>
        /// Time in milliseconds to wait for process to exit
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Apply \norestart argument to the SSV installation
        /// </summary>
        public bool NoRestart { get; set; }

        /// <summary>
        /// Any parameter failure is logged and rethrown; otherwise the base validation result is
        /// returned unchanged.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // File.Exists also returns false for a null or empty path, so a missing Installer
                // fails here.
                if (!File.Exists(Installer))
                {
                    throw new ActionParameterException("Parameter: Installer");
                }

                // Update runs pass no product switch (see GetArguments), so ProductType may be
                // empty only then.
                if (string.IsNullOrWhiteSpace(ProductType) && !UpdateMode)
                {
                    throw new ActionParameterException("Parameter: ProductType");
                }

                // A zero or negative value, e.g. 0 or -5, becomes 1,800,000 ms; Execute passes
                // TimeOut on as is.
                if (TimeOut <= 0)
                {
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

        /// <summary>
        /// Runs Executive installer on a remote system
        /// </summary>
        /// <returns></returns>
        public override ExecutiveInstallResult Execute()
        {
            // The base may return null, in which case a fresh result is filled in.
            ExecutiveInstallResult result = base.Execute() ?? new ExecutiveInstallResult();
            try
            {
                // Zero versions are passed; the probe is used here only to see whether any install
                // already exists, through its reported version, build or install path.
                Validation.ExecutivePrerequisite awaiter = new Validation.ExecutivePrerequisite { ComputerName = ComputerName, Credential = Credential, Version = new Version(), BuildNumber = new Version() };
                ExecutiveResult executivePrerequisite = awaiter.Execute();
                // Any one of the three values being present counts as an existing install, which
                // is allowed only in UpdateMode.
                if (executivePrerequisite.ActualVersion != null || executivePrerequisite.ActualBuildNumber != null || !string.IsNullOrEmpty(executivePrerequisite.InstallPath))
                {
                    if (!UpdateMode)
                    {
                        throw new InternalActionException(string.Format(Resources.InternalActionException, awaiter.GetType().Name));
                    }
                }

                // Absolute path used both to start the process and in the exit code message,
                // independent of the current directory.
                string localInstaller = Path.GetFullPath(Installer);
                string arguments = GetArguments();

                if (IsLocal())
                {
                    using (Process process = Process.Start(localInstaller, arguments))
                    {
                        // WaitForExit(int) returns false on timeout; the process is then killed, a
                        // failed kill is only logged, and TimeoutException is thrown either way.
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

                        // Codes 0 and 3010 always pass; others throw only while
                        // ThrowIfReturnNotNull is set.
                        if (process.ExitCode != 0 && process.ExitCode != RebootRequiredReturnCode && ThrowIfReturnNotNull)
                        {
                            throw new ProcessExitCodeException(string.Format(Resources.InstallerExitCodeException, localInstaller, process.ExitCode));
                        }

                        // The int exit code is cast to uint, so a negative code such as -1 is
                        // stored as 4294967295.
                        result.ReturnCode = (uint)process.ExitCode;
                        if (process.ExitCode == RebootRequiredReturnCode)
                        {
                            result.RebootRequired = true;
                        }
                    }
                }
                else
                {
                    // Returns a path local to the target, e.g. "C:\<guid>\setup.exe", not a share
                    // path.
                    string remoteInstaller = Distribute();
                    // The remote run is told not to throw on exit codes so this action applies its
                    // own rule below and can accept 3010.
                    ProcessInstallAction process = new ProcessInstallAction
                    {
                        ComputerName = ComputerName,
                        Credential = Credential,
                        TimeOut = TimeOut,
                        ThrowIfReturnNotNull = false,
                        CommandLine = $"{remoteInstaller} {arguments}"
                    };

                    try
                    {
                        ProcessInstallResult installResult = process.Execute();
                        // A remote run that did not reach Succeed is reported as an internal
                        // failure of ProcessInstallAction.
                        if (installResult.State != ResultState.Succeed)
                        {
                            throw new InternalActionException(string.Format(Resources.InternalActionException, process.GetType().Name));
                        }

                        if (installResult.ReturnCode != 0 && installResult.ReturnCode != RebootRequiredReturnCode && ThrowIfReturnNotNull)
                        {
                            throw new ProcessExitCodeException(
                                string.Format(
                                    Resources.InstallerExitCodeException,
                                    localInstaller,
                                    installResult.ReturnCode));
                        }

                        result.ReturnCode = installResult.ReturnCode;
                        if (installResult.ReturnCode == RebootRequiredReturnCode)
                        {
                            result.RebootRequired = true;
                        }
                    }
                    finally
                    {
                        // Cleanup errors are logged and swallowed so they cannot replace the
                        // install result or the exception already in flight.
                        try
                        {
                            if (!IsLocal())
                            {
                                string remoteDirectory = Path.GetDirectoryName(remoteInstaller);
                                if (remoteDirectory != null)
                                {
                                    // Turns the target-local folder into an administrative share
                                    // path: "C:\<guid>" on host "srv" becomes "\\srv\C$\<guid>".
                                    string remoteDir = string.Format(@"\\{0}\{1}", ComputerName, remoteDirectory.Replace(":", "$"));
                                    System.Action delete = delegate
                                    {
                                        if (Directory.Exists(remoteDir))
                                        {
                                            Directory.Delete(remoteDir, true);
                                        }
                                    };

                                    // The delete runs through ImpersonateRunInstallAction with the
                                    // action's Credential, as the copy in Distribute does.
                                    new ImpersonateRunInstallAction { Delegate = delete, Credential = Credential }.Execute();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DeploymentLog.Write(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exit code failures are rethrown with a generic installation failure message; the
                // installer path and code survive only in the log.
                DeploymentLog.Write(ex);
                if (ex is ProcessExitCodeException)
                {
                    throw new ProcessExitCodeException(string.Format(Resources.SsvInstallationFailed));
                }

                throw;
            }

            result.State = ResultState.Succeed;
            return result;
        }

        /// <summary>
        /// Return the installer's cli arguments
        /// </summary>
        /// <returns></returns>
        private string GetArguments()
        {
            // Each switch is appended with a leading space and a single backslash, e.g.
            // ProductType "X" with FullUI false and NoRestart true gives " \X \scripted
            // \norestart".
            string arguments = "";

            if (!UpdateMode)
            {
                arguments += " \\" + ProductType;
            }

            // Without FullUI the installer always gets the scripted (unattended) switch.
            if (!FullUI)
            {
                arguments += " \\scripted";
            }

            // The three "only" flags are independent; setting several appends each of their
            // switches.
            if (ServerOnly)
            {
                arguments += " \\server";
            }

            if (ConsoleOnly)
            {
                arguments += " \\console";
            }

            if (CmdletsOnly)
            {
                arguments += " \\powershell";
            }

            if (NoRestart)
            {
                arguments += " \\norestart";
            }

            return arguments;
        }

        /// <summary>
        /// Copies executive installer to target system
        /// </summary>
        /// <returns>Path to installer on target system</returns>
        private string Distribute()
        {
            // Path.GetFileName returns null only for a null path.
            string installerName = Path.GetFileName(Installer);
            if (installerName == null)
            {
                throw new NullReferenceException();
            }

            // Asks the target for a disk with at least 200 * 1024 * 1024 = 209,715,200 bytes free;
            // ActualDisk is a drive such as "C:".
            DiskFreeSpacePrerequisite awaiter = new DiskFreeSpacePrerequisite { ComputerName = ComputerName, Credential = Credential, FreeSpace = 200 * 1024 * 1024};
            DiskFreeSpaceResult diskFreeSpace = awaiter.Execute();
            if (diskFreeSpace.State != ResultState.Succeed)
            {
                throw new InternalActionException(string.Format(Resources.InternalActionException, awaiter.GetType().Name));
            }

            string disk = diskFreeSpace.ActualDisk;
            // A new GUID folder per run keeps copies apart and lets cleanup delete the whole
            // folder.
            string folder = Guid.NewGuid().ToString();
            // Components are found on the local side before the copy delegate runs.
            string[] components = FindComponents();

            System.Action distribute = delegate
            {
                // The drive colon becomes "$" to reach the administrative share, e.g.
                // "\\srv\C$\<guid>".
                DirectoryInfo distributionDirectory = Directory.CreateDirectory($@"\\{ComputerName}\{disk.Replace(":", "$")}\{folder}");

                // Overwrites an existing file; a failure here is not caught and stops the
                // distribution.
                File.Copy(Installer, Path.Combine(distributionDirectory.FullName, installerName), true);

                foreach (string component in components)
                {
                    string componentName = Path.GetFileName(component);
                    try
                    {
                        if (componentName != null)
                        {
                            File.Copy(component, Path.Combine(distributionDirectory.FullName, componentName), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A component that fails to copy is only a warning; the install still
                        // proceeds without it.
                        DeploymentLog.Write(string.Format(Resources.DistributeComponentFailed, componentName, ComputerName), ex, LogEntryType.Warning);
                    }
                }
            };

            new ImpersonateRunInstallAction { Delegate = distribute, Credential = Credential }.Execute();

            // Built from the drive and folder rather than the share path, so the command line uses
            // the target's own path.
            return Path.Combine($@"{disk}\{folder}", installerName);
        }

        /// <summary>
        /// Find additional components to distribute
        /// </summary>
        /// <returns></returns>
        private string[] FindComponents()
        {
            // Wildcard masks searched only in the installer's own directory, not in
            // subdirectories.
            var componentsMask = new[] { "EvveVexIntelligence*.msi", "EvveVexRESTSupport*.exe" };
            var components = new System.Collections.Generic.List<string>();

            try
            {
                FileInfo installer = new FileInfo(Installer);
                foreach (string mask in componentsMask)
                {
                    // The null-conditional guards a FileInfo with no parent directory.
                    var files = installer.Directory?.GetFiles(mask);
                    if (files != null)
                    {
                        components.AddRange(files.Select(f => f.FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                // A search failure is logged as a warning and whatever was found so far is still
                // returned.
                DeploymentLog.Write(Resources.FindComponentsFailed, ex, LogEntryType.Warning);
            }

            return components.ToArray();
        }
    }
}
