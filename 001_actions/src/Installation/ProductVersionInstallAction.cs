/*
 * Runs a local installer with "\scripted \version" arguments and reads the version_info.txt file
 * it writes into InstallPath. Any old copy of that file is deleted first, and the process is given
 * up to TimeOut to finish. If it runs longer, the process is killed and the action fails. Line one
 * of the file is parsed as the Version and an optional line two as the EULA file path.
 * ValidateParameters needs an existing installer file and a non-blank InstallPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ProductVersionInstallResult : ActionResult
    {
        public Version Version { get; set; }
        public string EulaFilePath { get; set; }
    }

    public class ProductVersionInstallAction : Common.Entity.Action<ProductVersionInstallResult>
    {
        private const string FileName = "version_info.txt";
        /// <summary>
        /// 180 seconds. The constructor sets it, and ValidateParameters restores it when TimeOut is
        /// zero.
        /// </summary>
        private readonly TimeSpan _defaultTimeOut = TimeSpan.FromSeconds(180);

        public ProductVersionInstallAction() { TimeOut = _defaultTimeOut; }

        public string Installer { get; set; }
        public string InstallPath { get; set; }
        public TimeSpan TimeOut { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (!File.Exists(Installer))
                {
                    throw new ActionParameterException("Parameter: Installer");
                }
                if (string.IsNullOrWhiteSpace(InstallPath))
                {
                    throw new ActionParameterException("Parameter: InstallPath");
                }
                // Only a span of exactly zero is replaced with the default.
                if (TimeOut.Ticks == 0)
                {
                    TimeOut = _defaultTimeOut;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override ProductVersionInstallResult Execute()
        {
            var result = base.Execute() ?? new ProductVersionInstallResult();
            try
            {
                // The installer is started as a process on this machine, not on a remote computer.
                var processStartInformation = new ProcessStartInfo(Installer)
                {
                    Arguments = "\\scripted \\version",
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                var path = Path.Combine(InstallPath, FileName);
                // An earlier run's file is removed so the existence check after exit succeeds only
                // if this run wrote it.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                using (var process = Process.Start(processStartInformation))
                {
                    // TotalMilliseconds is cast to int, so the default 180 seconds waits 180000
                    // ms. On timeout the process is killed and TimeoutException is raised, and a
                    // failed kill is only logged as a warning.
                    if (!process.WaitForExit((int) TimeOut.TotalMilliseconds))
                    {
                        try { process.Kill(); }
                        catch (Exception ex)
                        {
                            DeploymentLog.Write(ex.Message, LogEntryType.Warning);
                        }
                        throw new TimeoutException();
                    }
                }

                // Missing output after a normal exit raises FileNotFoundException carrying the
                // expected path.
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException(null, path);
                }

                var lines = File.ReadAllLines(path);
                // The first line must parse as a Version such as 1.2.3.4. Otherwise the Version
                // constructor throws, and the error is logged and rethrown.
                result.Version = new Version(lines[0]);
                // A second line, when present, becomes EulaFilePath, and any further lines are
                // ignored.
                if (lines.Length > 1)
                {
                    result.EulaFilePath = lines[1];
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
