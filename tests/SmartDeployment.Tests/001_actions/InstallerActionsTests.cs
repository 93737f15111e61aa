using System;
using System.IO;
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.VasaProvider;
using EvveVex.SmartDeployment.Actions.vCenterPlugin;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;

namespace SmartDeployment.Tests.InstallerActions
{
    /// <summary>
    /// The installer actions on the local computer, with a shell script standing for the installer and its exit code.
    /// </summary>
    public class InstallerActionsTests
    {
        private static string Installer(int exitCode)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "setup.sh");
            File.WriteAllText(path, "#!/bin/sh\nexit " + exitCode + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        // Exit codes on Linux stop at 255, so the reboot code 3010 can't be had here.
        [Fact]
        public void VCenterPlugin_Installs()
        {
            var action = new VCPInstallAction { Installer = Installer(0) };
            action.ValidateParameters();

            var result = action.Execute();

            Assert.Equal(0u, result.ReturnCode);
            Assert.False(result.RebootRequired);
            Assert.Equal(ResultState.Passed, result.State);
        }

        [Fact]
        public void VCenterPlugin_FailingInstaller_Throws()
        {
            var action = new VCPInstallAction { Installer = Installer(67) };
            action.ValidateParameters();

            Assert.Throws<ProcessExitCodeException>(() => action.Execute());
        }

        [Fact]
        public void VasaProvider_Installs()
        {
            var action = new VasaProviderInstallAction { Installer = Installer(0), DcsVasaPassword = "pwd", Port = 8443 };
            action.ValidateParameters();

            var result = action.Execute();

            Assert.Equal(0u, result.ReturnCode);
            Assert.Equal(ResultState.Passed, result.State);
        }

        [Fact]
        public void MissingInstaller_IsRefused()
        {
            var action = new VCPInstallAction { Installer = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) };

            Assert.Equal("Parameter: Installer", Assert.Throws<ActionParameterException>(() => action.ValidateParameters()).Message);
        }
    }
}
