using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;
using static SmartDeployment.Tests.StorageServerActions.StorageServerGroup;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// The server ports of a storage server group: role, iSCSI name, alias, presence and the mirror paths of the pair.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class StorageServerPortTests
    {
        private static ServeriScsiPortData Port(StorageServerGroup group, string physicalName) =>
            group.Proxy.GetPorts().OfType<ServeriScsiPortData>().Single(p => p.PhysicalName == physicalName);

        [Fact]
        public void Sets_a_server_port_role_iscsi_name_and_alias()
        {
            using (var group = new StorageServerGroup())
            {
                var timeout = TimeSpan.FromSeconds(3);
                Assert.Equal(ResultState.Passed, new ServerPortRoleInstallAction { ComputerName = group.Address, Credential = Admin, PhysicalName = "FE2", PortRole = PortRole.InitiatorTarget, Timeout = timeout }.Execute().State);
                Assert.Equal(PortRole.InitiatorTarget, Port(group, "FE2").ServerPortProperties.Role);
                Assert.Equal(ResultState.Passed, new ServerPortRolePrerequisite { ComputerName = group.Address, Credential = Admin, PhysicalName = "FE2", PortRole = PortRole.InitiatorTarget }.Execute().State);
                Assert.NotEqual(ResultState.Passed, new ServerPortRolePrerequisite { ComputerName = group.Address, Credential = Admin, PhysicalName = "MR2", PortRole = PortRole.Target }.Execute().State);

                var iqn = new ServerPortIqnInstallAction { ComputerName = group.Address, Credential = Admin, PhysicalName = "FE2", ServerName = "SSY_2", PortName = "Front End #2", Timeout = timeout }.Execute();
                Assert.Equal("iqn.2000-08.com.evvevex:ssy-2-frontend2", iqn.Iqn);
                var port = Port(group, "FE2");
                Assert.Equal(iqn.Iqn, ((ServeriScsiPortPropertiesData)port.ServerPortProperties).NodeName);
                Assert.Equal(iqn.Iqn, port.PortName);
                Assert.Equal(PortRole.InitiatorTarget, port.ServerPortProperties.Role);

                Assert.Equal(ResultState.Passed, new ServerPortNameInstallAction { ComputerName = group.Address, Credential = Admin, PhysicalName = "FE2", Alias = "Front end", Description = "to the hosts" }.Execute().State);
                Assert.Equal("Front end", Port(group, "FE2").Alias);

                Assert.ThrowsAny<Exception>(() => new ServerPortNameInstallAction { ComputerName = group.Address, Credential = Admin, PhysicalName = "FE9", Alias = "x" }.Execute());
                Assert.Throws<ActionParameterException>(() => new ServerPortIqnInstallAction { ComputerName = group.Address, Credential = Admin, PhysicalName = "FE2", ServerName = "ssy2" }.Execute());
            }
        }

        [Fact]
        public void Finds_the_ports_present_and_names_the_missing()
        {
            using (var group = new StorageServerGroup())
            {
                var result = new PortPresentedPrerequisite { ComputerName = group.Address, Credential = Admin, PhysicalNameList = new[] { "FE1", "mr2", "FE3" }, RetryCount = 1 }.Execute();

                Assert.NotEqual(ResultState.Passed, result.State);
                Assert.Equal(new[] { "FE3" }, result.MissingPorts);
                Assert.Equal(ResultState.Passed, new PortPresentedPrerequisite { ComputerName = group.Address, Credential = Admin, PhysicalNameList = new[] { "FE1", "MR1", "FE2", "MR2" }, RetryCount = 1 }.Execute().State);
            }
        }

        [Fact]
        public void Loops_each_server_initiator_back_to_its_front_end_ports()
        {
            using (var group = new StorageServerGroup())
            {
                var proxy = group.Proxy;
                foreach (var name in new[] { "FE1", "FE2" })
                {
                    proxy.SetServerPortProperties(Port(group, name).Id, new ServeriScsiPortPropertiesData { Role = PortRole.InitiatorTarget, NodeName = Port(group, name).PortName });
                }
                var check = new PortLoopPrerequisite { ComputerName = group.Address, Credential = Admin };
                Assert.NotEqual(ResultState.Passed, check.Execute().State);

                Assert.Equal(ResultState.Passed, new PortLoopInstallAction { ComputerName = group.Address, Credential = Admin }.Execute().State);

                Assert.Equal(ResultState.Passed, check.Execute().State);
                foreach (var initiator in proxy.GetPorts().OfType<ServerMSiScsiInitiatorData>())
                {
                    var target = proxy.GetiScsiSessions().Single(s => s.Target.InitiatorId == initiator.Id && s.Connected).Target.TargetName;
                    Assert.Equal(initiator.HostId, proxy.GetPorts().Single(p => p.PortName == target).HostId);
                }

                // a server with no front-end port to loop to
                proxy.SetServerPortProperties(Port(group, "FE1").Id, new ServeriScsiPortPropertiesData { Role = PortRole.HAMirror, NodeName = Port(group, "FE1").PortName });
                proxy.SetServerPortProperties(Port(group, "MR1").Id, new ServeriScsiPortPropertiesData { Role = PortRole.None, NodeName = Port(group, "MR1").PortName });
                Assert.Throws<DeploymentException>(() => new PortLoopInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server1 }.Execute());
            }
        }

        [Fact]
        public void Connects_the_mirror_ports_of_the_pair_both_ways()
        {
            using (var group = new StorageServerGroup())
            {
                Assert.Equal(ResultState.Passed, new ConnectMirrorPortsAction { ComputerName = group.Address, Credential = Admin }.Execute().State);

                var proxy = group.Proxy;
                var sessions = proxy.GetiScsiSessions();
                var initiators = proxy.GetPorts().OfType<ServerMSiScsiInitiatorData>().ToArray();
                Assert.Equal(2, sessions.Length);
                Assert.All(sessions, s => Assert.True(s.Connected));
                foreach (var initiator in initiators)
                {
                    // each server's initiator logs in to the other server's mirror port only
                    var target = sessions.Single(s => s.Target.InitiatorId == initiator.Id).Target.TargetName;
                    var mirror = proxy.GetPorts().OfType<ServeriScsiPortData>().Single(p => p.PortName == target);
                    Assert.True(mirror.ServerPortProperties.Role.HasFlag(PortRole.HAMirror));
                    Assert.NotEqual(initiator.HostId, mirror.HostId);
                }

                // a second run finds the sessions
                new ConnectMirrorPortsAction { ComputerName = group.Address, Credential = Admin }.Execute();
                Assert.Equal(2, proxy.GetiScsiSessions().Length);
            }
        }
    }
}
