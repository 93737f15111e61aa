using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Language;
using System.Net;
using System.Xml.Serialization.Configuration;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using Xunit;

namespace SmartDeployment.Tests.ClusterActions
{
    /// <summary>
    /// The failover cluster actions. Failover clustering can't be had here: what runs is what the actions decide
    /// without a cluster, their scripts, and a script action reporting the missing FailoverClusters module.
    /// </summary>
    public class ClusterActionsTests
    {
        const string SectionName = "system.xml.serialization/xmlSerializer";

        static readonly Dictionary<string, Func<bool>> Validations = new Dictionary<string, Func<bool>>
        {
            ["ClusterInstallAction NodeList"] = () => new ClusterInstallAction { Name = "cl1", NodeList = new[] { "node1", "NODE1" } }.ValidateParameters(),
            ["ClusterInstallAction AddressList"] = () => new ClusterInstallAction { Name = "cl1", NodeList = new[] { "node1" }, AddressList = new IPAddress[] { null } }.ValidateParameters(),
            ["ClusterFileServerInstallAction IgnoreNetworkList"] = () => new ClusterFileServerInstallAction { Name = "fs1", IgnoreNetworkList = new string[0] }.ValidateParameters(),
            ["ClusterNodeInstallAction Name"] = () => new ClusterNodeInstallAction { ClusterName = "cl1" }.ValidateParameters(),
            ["ClusterVirtualMachineInstallAction VirtualMachineName"] = () => new ClusterVirtualMachineInstallAction { VirtualMachineId = Guid.NewGuid().ToString() }.ValidateParameters(),
            ["ClusterTestPrerequisite NodeList"] = () => new ClusterTestPrerequisite { NodeList = new[] { "node1", " " } }.ValidateParameters(),
        };

        [Theory]
        [InlineData("ClusterInstallAction NodeList")]
        [InlineData("ClusterInstallAction AddressList")]
        [InlineData("ClusterFileServerInstallAction IgnoreNetworkList")]
        [InlineData("ClusterNodeInstallAction Name")]
        [InlineData("ClusterVirtualMachineInstallAction VirtualMachineName")]
        [InlineData("ClusterTestPrerequisite NodeList")]
        public void Refuses_a_parameter_out_of_its_rule(string actionAndParameter)
        {
            var exception = Assert.Throws<ActionParameterException>(() => Validations[actionAndParameter]());
            Assert.Equal("Parameter: " + actionAndParameter.Split(' ')[1], exception.Message);
        }

        [Theory]
        [InlineData(typeof(ClusterInstallAction))]
        [InlineData(typeof(ClusterNodeInstallAction))]
        [InlineData(typeof(ClusterFileServerInstallAction))]
        [InlineData(typeof(ClusterScaleOutFileServerInstallAction))]
        [InlineData(typeof(ClusterVirtualMachineInstallAction))]
        [InlineData(typeof(ClusterTestPrerequisite))]
        public void Ships_a_script_that_reads_only_its_actions_parameters_and_returns_its_result(Type actionType)
        {
            // Where PowerShellAction looks: PowerShell\<ClassName>.ps1 beside the assemblies.
            var path = Path.Combine(AppContext.BaseDirectory, "PowerShell", actionType.Name + ".ps1");
            Token[] tokens;
            ParseError[] errors;
            var script = Parser.ParseFile(path, out tokens, out errors);

            Assert.Empty(errors);
            var read = script.FindAll(a => a is MemberExpressionAst m && m.Expression is VariableExpressionAst v && v.VariablePath.UserPath == "action", true)
                .Select(a => ((StringConstantExpressionAst)((MemberExpressionAst)a).Member).Value).Distinct().ToList();
            Assert.NotEmpty(read);
            Assert.All(read, name => Assert.NotNull(actionType.GetProperty(name)));
            var resultType = actionType.BaseType.GetGenericArguments()[0];
            Assert.Contains("[" + resultType.FullName + "]::new()", File.ReadAllText(path));
        }

        [Fact]
        public void Cluster_validation_runs_its_script_and_reports_the_missing_FailoverClusters_module()
        {
            // .NET Framework declared the xmlSerializer section in machine.config; here the program's configuration does.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (configuration.GetSection(SectionName) == null)
            {
                var group = new ConfigurationSectionGroup();
                configuration.SectionGroups.Add("system.xml.serialization", group);
                group.Sections.Add("xmlSerializer", new XmlSerializerSection());
                configuration.Save(ConfigurationSaveMode.Minimal);
            }
            var prerequisite = new ClusterTestPrerequisite { NodeList = new[] { "node1", "node2" } };

            // The script is read first; then the runspace fails to open without the FailoverClusters module.
            var exception = Assert.ThrowsAny<Exception>(() => prerequisite.Execute());

            Assert.Contains("'FailoverClusters'", exception.Message);
            var section = (XmlSerializerSection)ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection(SectionName);
            Assert.False(section.UseLegacySerializerGeneration);
        }
    }
}
