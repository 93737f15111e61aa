/*
 * Holds one constant, the role id used for the administrator system role.
 */
namespace EvveVex.SmartDeployment.Common.Vim
{
    public class VimAuthorizationRole
    {
        public const int AdministratorSystemRoleId = -1;
    }
}
