using System;
using System.Collections.Generic;
using System.IO;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;

namespace SmartDeployment.Tests.Entity
{
    public class SumResult : PowerShellActionResult
    {
        public int Sum { get; set; }
    }

    public class SumAction : PowerShellAction<SumResult>
    {
        public int A { get; set; }
        public int B { get; set; }
    }

    public class PowerShellActionTests
    {
        const string SumScript =
            "param($action)\n" +
            "'some output'\n" +
            "$r = [SmartDeployment.Tests.Entity.SumResult]::new()\n" +
            "$r.Sum = $action.A + $action.B\n" +
            "$r.State = 'Passed'\n" +
            "$r\n";

        static string ScriptFolder(string subfolder, string script)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, subfolder));
            File.WriteAllText(Path.Combine(dir, subfolder, "SumAction.ps1"), script);
            return dir;
        }

        [Theory]
        [InlineData("", "")]
        [InlineData("PowerShell", "")]
        [InlineData("", "SumAction.ps1")]
        public void RunsTheActionScriptAndReturnsItsResult(string subfolder, string file)
        {
            var dir = ScriptFolder(subfolder, SumScript);
            var action = new SumAction { A = 2, B = 3, Location = Path.Combine(dir, file) };

            var result = action.Execute();

            Assert.Equal(5, result.Sum);
            Assert.Equal(ResultState.Passed, result.State);
        }

        [Fact]
        public void FailoverModuleIsImportedUnderItsRealName()
        {
            var action = new SumAction { Location = ScriptFolder("", SumScript), ModuleList = new List<Module> { Module.FailoverClusterCmdlets } };

            // There is no failover clustering module here: the runspace fails to open, naming the module it imports.
            var exception = Assert.ThrowsAny<Exception>(() => action.Execute());
            Assert.Contains("'FailoverClusters'", exception.Message);
        }

        [Fact]
        public void ScriptReturningNoResultThrows()
        {
            var action = new SumAction { Location = ScriptFolder("", "param($action)\n'only text'\n") };

            var exception = Assert.Throws<ActionResultNotFoundException>(() => action.Execute());
            Assert.Equal("Action result not found.", exception.Message);
        }
    }
}
