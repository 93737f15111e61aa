/*
 * Checks whether this prerequisite's Credential validates against the local accounts of
 * ComputerName through a machine-scoped PrincipalContext.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.ServiceProcess;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class CredentialResult : RemotePrerequisiteResult
    {

    }

    public class CredentialPrerequisite : RemotePrerequisite<CredentialResult>
    {
        public override CredentialResult Execute()
        {
            CredentialResult result = base.Execute() ?? new CredentialResult();

            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine, ComputerName))
                {

                    // Errors from ValidateCredentials are swallowed, so a failed attempt simply
                    // leaves the state unchanged. Only errors from creating or disposing the
                    // context reach the outer handler, which logs and rethrows them.
                    try
                    {
                        if (context.ValidateCredentials(Credential.UserName, Credential.Password))
                            result.State = ResultState.Success;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
