using System;
using System.IO;
using System.Linq;
using EvveVex.SmartDeployment.Actions.TIN;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;

namespace SmartDeployment.Tests.TinActions
{
    /// <summary>
    /// TIN provisioning: ExtractScriptsAction writes the scripts beside the action library, then each TIN action runs its
    /// &lt;ClassName&gt;.ps1 in-process. Only the scripts that need no hypervisor run here. The tests share the scripts'
    /// folder, so they run one after the other (one class).
    /// </summary>
    public class TinActionsTests
    {
        private static readonly string Scripts = Path.Combine(Path.GetDirectoryName(typeof(ExtractScriptsAction).Assembly.Location), "PowerShell");

        public TinActionsTests()
        {
            Assert.Equal(ResultState.Passed, new ExtractScriptsAction().Execute().State);
        }

        [Fact]
        public void ExtractScripts_WritesTheScriptOfEveryTinActionAndTheShellTemplates()
        {
            var tinActions = typeof(ExtractScriptsAction).Assembly.GetTypes()
                .Where(t => t.Namespace == typeof(ExtractScriptsAction).Namespace && !t.IsAbstract && typeof(IPowerShellActionResult).IsAssignableFrom(t.BaseType.GetGenericArguments().FirstOrDefault() ?? typeof(object)))
                .Select(t => t.Name).ToArray();

            Assert.Equal(15, tinActions.Length);
            Assert.All(tinActions, name => Assert.True(File.Exists(Path.Combine(Scripts, name + ".ps1")), name + ".ps1"));
            Assert.Equal(5, Directory.GetFiles(Scripts, "*_template.sh").Length);
            Assert.Contains("#HOSTS#", File.ReadAllText(Path.Combine(Scripts, "TinCommonWriteHosts_template.sh")));
        }

        [Fact]
        public void HyperVPrerequisite_ReadsTheScriptsBooleanAnswer()
        {
            var result = new TinHyperVPrerequisite().Execute();

            // No Hyper-V here: the script answers false, and the prerequisite has still run.
            Assert.Equal(false, result.RawResult);
            Assert.False(result.IsHyperVInstalledCompletely);
            Assert.Equal(ResultState.Passed, result.State);
        }

        [Fact]
        public void GetVmHost_WithoutHyperVHost_DoesNotSucceed()
        {
            var result = new TinHypervGetVmHostAction().Execute();

            Assert.Equal(0, result.Count);
            Assert.NotEqual(ResultState.Passed, result.State);
        }

        [Fact]
        public void PrepareLinuxProvision_FillsInTheTemplatesFromTheHostsFile()
        {
            File.WriteAllLines(Path.Combine(Scripts, "hosts"), new[] { "10.0.0.1 tin-node1", "10.0.0.2 tin-node2", "10.0.0.4 tin-node4" });

            var result = new TinHypervPrepareLinuxProvisionAction().Execute();

            var written = Assert.IsType<string[]>(result.RawResult);
            Assert.Equal(7, written.Length);
            Assert.Equal(ResultState.Passed, result.State);
            var password = File.ReadAllLines(Path.Combine(Scripts, "grafana_creds.txt")).Single(l => l.StartsWith("password=")).Substring(9);
            Assert.Equal(16, password.Length);
            Assert.Contains("GF_SECURITY_ADMIN_PASSWORD=" + password + "'", File.ReadAllText(Path.Combine(Scripts, "TinCommonNode44_grafana.sh")));
            Assert.Contains("for node in 10.0.0.1 10.0.0.2 10.0.0.4; do", File.ReadAllText(Path.Combine(Scripts, "TinCommonNode42.sh")));
            var hosts = File.ReadAllText(Path.Combine(Scripts, "TinCommonWriteHosts.sh"));
            Assert.Contains("10.0.0.1 tin-node1\n10.0.0.2 tin-node2\n10.0.0.4 tin-node4\nHOSTS", hosts);
            Assert.DoesNotContain("\r", hosts);
            Assert.All(written, file => Assert.DoesNotContain("#HOSTS#", File.ReadAllText(file)));
        }

        [Fact]
        public void PrepareLinuxProvision_WithoutHostsFile_Throws()
        {
            File.Delete(Path.Combine(Scripts, "hosts"));

            var exception = Assert.ThrowsAny<Exception>(() => new TinEsxPrepareLinuxProvisionAction().Execute());
            Assert.Contains("run TinEsxPrepareHostFileAction first", exception.Message);
        }
    }
}
