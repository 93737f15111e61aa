using System;
using System.Collections.Generic;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.SMP;
using EvveVex.SmartDeployment.Actions.Update;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using Xunit;
using static SmartDeployment.Tests.StorageServerActions.StorageServerGroup;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// The storage server family's work on the Windows host beside the storage server (product install, passwords,
    /// files, disks): it runs on Windows only; here, the parameters each action checks before it reaches the host.
    /// </summary>
    public class StorageServerHostTests
    {
        public static IEnumerable<object[]> ActionsWithoutTheirParameters()
        {
            const string host = "ssy-host";
            yield return new object[] { (Func<object>)(() => new ExecutiveInstallAction { ComputerName = host, Installer = "missing-setup.exe", ProductType = "Full" }.Execute()) };
            yield return new object[] { (Func<object>)(() => new ExecutivePasswordInstallAction { ComputerName = host }.Execute()) };
            yield return new object[] { (Func<object>)(() => new ExecutivePasswordPrerequisite { ComputerName = host }.Execute()) };
            yield return new object[] { (Func<object>)(() => new ExecutiveSnmpPasswordInstallAction { ComputerName = host }.Execute()) };
            yield return new object[] { (Func<object>)(() => new PerfmonAgentPasswordInstallAction { ComputerName = host }.Execute()) };
            yield return new object[] { (Func<object>)(() => new IntegrationKitInstallAction { ComputerName = host }.Execute()) };
            yield return new object[] { (Func<object>)(() => new GetExpertModeCodeInstallAction().Execute()) };
            yield return new object[] { (Func<object>)(() => new DiskDiscoverIndexInstallAction { ComputerName = host, Credential = Admin }.Execute()) };
            yield return new object[] { (Func<object>)(() => new RegisterSmpStorageArrayInstallAction { SmpNode = host }.Execute()) };
        }

        [Theory]
        [InlineData("ssy1.example.com", "SSY1", true)]
        [InlineData("ssy1.example.com", "ssy1.example.org", false)]
        [InlineData("ssy1", "ssy2.example.com", false)]
        [InlineData("", "ssy2", true)]
        public void A_host_name_resolves_consistently_when_the_names_agree_as_far_as_both_go(string host1, string host2, bool same)
        {
            Assert.Equal(same, IPHostVerificationPrerequisite.CheckIfHostNamesAreSame(host1, host2));
        }

        [Theory]
        [MemberData(nameof(ActionsWithoutTheirParameters))]
        public void An_action_on_the_host_checks_its_parameters_first(Func<object> execute)
        {
            Assert.Throws<ActionParameterException>(() => execute());
        }
    }
}
