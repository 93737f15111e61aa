using System;
using System.IO;
using System.Net;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;

namespace SmartDeployment.Tests.ProxmoxActions
{
    /// <summary>
    /// The Proxmox jobs that log in to the node's shell over SSH/SCP, against the node shell stand-in that
    /// stubs/ProxmoxNodeShell/setup.sh sets up (sshd on 127.0.0.1:22, its test user, pvesm and ssy-plugin stand-ins).
    /// The template's deploy installs the plugin on the same node shell (/tmp/ssy-plugin.deb): its collection.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class ProxmoxNodeShellTests
    {
        // The test user that stubs/ProxmoxNodeShell/setup.sh makes.
        internal const string Host = "127.0.0.1";
        internal const string User = "pvenode";
        internal const string Password = "pvenode-test";

        // A local folder for the files to upload: the node's /tmp is this machine's /tmp.
        internal static string LocalFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sd-local-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void Validates_the_node_packages_over_ssh()
        {
            var result = new ValidateDependentPackages { ComputerName = Host, UserName = User, Password = Password }.Execute();

            Assert.Equal(ResultState.Passed, result.State);
            Assert.ThrowsAny<Exception>(() => new ValidateDependentPackages { ComputerName = Host, UserName = User, Password = "wrong" }.Execute());
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(3, false)]
        public void Uploads_a_custom_script_to_tmp_and_runs_it(int exitCode, bool passes)
        {
            string name = "sd-script-" + Guid.NewGuid().ToString("N");
            string local = LocalFolder();
            string script = Path.Combine(local, name + ".sh");
            string marker = Path.Combine("/tmp", name + ".ran");
            File.WriteAllText(script, $"#!/bin/bash\nid -un > '{marker}'\nexit {exitCode}\n");
            try
            {
                var result = new ProxmoxCustomScriptExecution { ComputerName = Host, Credential = new NetworkCredential(User, Password), ScriptFilePath = script }.Execute();

                Assert.Equal(passes ? ResultState.Passed : ResultState.Failed, result.State);
                Assert.Equal(User, File.ReadAllText(marker).Trim());
                // A script that ran through is removed from /tmp again.
                Assert.Equal(exitCode != 0, File.Exists("/tmp/" + name + ".sh"));
            }
            finally
            {
                Directory.Delete(local, true);
                File.Delete(marker);
                File.Delete("/tmp/" + name + ".sh");
            }
        }

        [Fact]
        public void Uploads_only_a_deb_package_to_tmp()
        {
            string local = LocalFolder();
            string deb = Path.Combine(local, "sd-upload-" + Guid.NewGuid().ToString("N") + ".deb");
            string other = Path.ChangeExtension(deb, ".tar");
            File.WriteAllBytes(deb, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(other, new byte[] { 1, 2, 3 });
            try
            {
                var result = new ProxmoxUploadToTmpAction { ComputerName = Host, SourcePath = deb, SshUser = User, SshPassword = Password }.Execute();

                Assert.Equal((ResultState.Passed, "/tmp/" + Path.GetFileName(deb)), (result.State, result.UPId));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(result.UPId));
                File.Delete(result.UPId);
                Assert.Throws<ActionParameterException>(() => new ProxmoxUploadToTmpAction { ComputerName = Host, SourcePath = other, SshUser = User, SshPassword = Password }.Execute());
            }
            finally
            {
                Directory.Delete(local, true);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Uploads_the_plugin_installer_to_tmp_and_installs_it(bool sound)
        {
            string local = LocalFolder();
            string deb = Path.Combine(local, "ssy-plugin.deb");
            // The plugin installer that stubs/ProxmoxNodeShell/setup.sh builds; a broken one fails to install.
            if (sound)
                File.Copy("/opt/pve-node-standin/ssy-plugin.deb", deb);
            else
                File.WriteAllText(deb, "not a package");
            try
            {
                var upload = new ProxmoxUploadToTmpAction { ComputerName = Host, SourcePath = deb, SshUser = User, SshPassword = Password }.Execute();
                var install = new InstallProxmoxPlugin { ComputerName = Host, Credential = new NetworkCredential(User, Password) }.Execute();

                Assert.Equal("/tmp/ssy-plugin.deb", upload.UPId);
                Assert.Equal(sound ? ResultState.Passed : ResultState.Failed, install.State);
                // The installer is removed once installed.
                Assert.Equal(!sound, File.Exists(upload.UPId));
                Assert.True(File.Exists("/usr/bin/ssy-plugin"));
            }
            finally
            {
                Directory.Delete(local, true);
                File.Delete("/tmp/ssy-plugin.deb");
            }
        }
    }
}
