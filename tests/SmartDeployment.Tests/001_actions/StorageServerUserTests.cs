using System;
using System.Linq;
using System.Net;
using System.ServiceModel.Security;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;
using static SmartDeployment.Tests.StorageServerActions.StorageServerGroup;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// Connection, product, users, roles and passwords of a storage server group.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class StorageServerUserTests
    {
        [Fact]
        public void Connects_to_the_group_and_checks_its_product_and_a_wrong_password_is_refused()
        {
            using (var group = new StorageServerGroup())
            {
                var connection = new ExecutiveConnectionPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute();
                Assert.Equal(ResultState.Passed, connection.State);
                Assert.Equal(new[] { group.Server1, group.Server2 }, connection.ServerGroup.HostNames.OrderBy(h => h));

                var product = new ExecutiveProductPrerequisite { ComputerName = group.Address, Credential = Admin, ProductTypes = new[] { "Trial", "Full" } }.Execute();
                Assert.Equal(ResultState.Passed, product.State);
                Assert.All(product.Servers, s => Assert.Equal("15.0.1000.0", s.ProductBuild));
                Assert.NotEqual(ResultState.Passed, new ExecutiveProductPrerequisite { ComputerName = group.Address, Credential = Admin, ProductTypes = new[] { "Trial" } }.Execute().State);

                var wrong = new NetworkCredential(Admin.UserName, "wrong");
                Assert.Throws<MessageSecurityException>(() => new ExecutiveConnectionPrerequisite { ComputerName = group.Address, Credential = wrong }.Execute());
                Assert.False(UserPrerequisite.CanUserConnect(group.Address, wrong));
            }
        }

        [Fact]
        public void Makes_the_DcsAdmin_account_a_user_with_its_roles_once()
        {
            using (var group = new StorageServerGroup())
            {
                Assert.NotEqual(ResultState.Passed, new UserPrerequisite { ComputerName = group.Address, Credential = DcsAdmin }.Execute().State);

                var install = new UserInstallAction { ComputerName = group.Address, Credential = Admin, NewUserCredential = DcsAdmin, IsVVolManagersRole = true };
                Assert.Equal(ResultState.Passed, install.Execute().State);

                var user = group.Proxy.GetUsers().Single(u => u.Name == DcsAdmin.UserName);
                var replication = group.Proxy.GetRoles().Single(r => r.Alias == "VVol Replication Privileges");
                Assert.Equal(EvveVex.Executive.ReplicationPrivileges.Grant, replication.Privileges.Replications);
                Assert.Equal(new[] { Owners, VVolManagers, Guid.Parse(replication.Id) }.OrderBy(g => g), user.RoleIds.Select(Guid.Parse).OrderBy(g => g));
                Assert.Equal(ResultState.Passed, new UserPrerequisite { ComputerName = group.Address, Credential = DcsAdmin, IsOnwerRole = true }.Execute().State);
                Assert.NotEqual(ResultState.Passed, new UserPrerequisite { ComputerName = group.Address, Credential = DcsAdmin, IsOnwerRole = true, IsReaderRole = true }.Execute().State);
                Assert.Equal(ResultState.Passed, new UserInRolePrerequisite { ComputerName = group.Address, Credential = DcsAdmin, UserRoleId = VVolManagers }.Execute().State);
                Assert.NotEqual(ResultState.Passed, new UserInRolePrerequisite { ComputerName = group.Address, Credential = DcsAdmin, UserRoleId = Readers }.Execute().State);

                // the second run finds the user and its roles and changes nothing
                Assert.Equal(ResultState.Passed, install.Execute().State);
                Assert.Single(group.Proxy.GetUsers(), u => u.Name == DcsAdmin.UserName);
                Assert.Single(group.Proxy.GetRoles(), r => r.Alias == "VVol Replication Privileges");
            }
        }

        [Fact]
        public void A_user_that_can_not_log_in_or_lacks_its_role_fails_the_install()
        {
            using (var group = new StorageServerGroup())
            {
                // an account the machines do not know becomes a user but still can't connect
                var unknown = new NetworkCredential("nobody", "x");
                Assert.ThrowsAny<Exception>(() => new UserInstallAction { ComputerName = group.Address, Credential = Admin, NewUserCredential = unknown }.Execute());

                // a user without the owner role, in the VVol Managers role alone
                var user = group.Proxy.CreateUser(DcsAdmin.UserName);
                Assert.ThrowsAny<Exception>(() => new UserInstallAction { ComputerName = group.Address, Credential = Admin, NewUserCredential = DcsAdmin }.Execute());
                Assert.NotEqual(ResultState.Passed, new UserPrerequisite { ComputerName = group.Address, Credential = DcsAdmin, IsOnwerRole = true }.Execute().State);
                group.Proxy.AssignRole(user.Id, VVolManagers.ToString());
                Assert.Equal(ResultState.Passed, new UserPrerequisite { ComputerName = group.Address, Credential = DcsAdmin, IsOnwerRole = false, IsVVolManagersRole = true }.Execute().State);
                Assert.NotEqual(ResultState.Passed, new UserPrerequisite { ComputerName = group.Address, Credential = DcsAdmin, IsOnwerRole = false, IsReaderRole = true }.Execute().State);
            }
        }

        [Theory]
        [InlineData("administrator", true)]
        [InlineData("DcsAdmin", false)]
        public void Before_the_current_user_api_the_owner_role_is_a_write_privilege(string userName, bool owner)
        {
            using (var group = new StorageServerGroup(productBuild: "15.0.400.0"))
            {
                group.Proxy.CreateUser(DcsAdmin.UserName);
                var credential = userName == Admin.UserName ? Admin : DcsAdmin;

                var result = new UserInRolePrerequisite { ComputerName = group.Address, Credential = credential, UserRoleId = Owners }.Execute();

                Assert.Equal(owner, result.State == ResultState.Passed);
                Assert.Empty(group.Proxy.GetClients());
                Assert.Throws<NotSupportedException>(() => new UserInRolePrerequisite { ComputerName = group.Address, Credential = credential, UserRoleId = Readers }.Execute());
            }
        }

        [Fact]
        public void Makes_the_account_the_program_runs_as_an_owner()
        {
            using (var group = new StorageServerGroup())
            {
                Assert.False(CurrentUserPrerequisite.CanCurrentUserConnect(group.Address));

                Assert.Equal(ResultState.Passed, new CurrentUserInstallAction { ComputerName = group.Address, Credential = Admin }.Execute().State);

                Assert.Equal(ResultState.Passed, new CurrentUserPrerequisite { ComputerName = group.Address }.Execute().State);
                var user = group.Proxy.GetUsers().Single(u => u.Name.EndsWith(Environment.UserName));
                Assert.Contains(Owners.ToString(), user.RoleIds, StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
