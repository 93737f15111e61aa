/*
 * Creates an NFS share by checking the remote OS version and delegating to one of two
 * implementation actions, to which it copies ComputerName, Credential, Name and Path. The chosen
 * action's result is returned as it is when successful. Otherwise an InternalActionException
 * naming that action is thrown, then logged and rethrown.
 */
using System;
using System.Collections.Generic;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// NFS Share setup.
    /// </summary>
    public class NfsShareInstallAction : __NfsShareInstallAction
    {
        public override NfsShareInstallResult Execute()
        {
            // The inherited result is discarded; only the delegated action's result is returned.
            base.Execute();

            NfsShareInstallResult result;

            try
            {
                var osValidation = new SystemVersionPrerequisite
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    Versions = new List<FullVersion>{ new FullVersion() }
                };

                var osResult = osValidation.Execute();

                __NfsShareInstallAction implementationAction;

                // If we are on Windows 7/2008 R2 then we need to use MSNFS.
                if (osResult.ActualVersion.Version > new Version(6, 1, 7601))
                {
                    // The comparison is strictly greater, so 6.1.7601 itself goes to the MSNFS
                    // branch, while a version such as 6.2.9200 lands here.
                    implementationAction = new NfsShareMsftInstallAction();
                }
                else
                {
                    implementationAction = new NfsShareMsnfsInstallAction();
                }
                
                implementationAction.ComputerName = ComputerName;
                implementationAction.Credential = Credential;
                implementationAction.Name = Name;
                implementationAction.Path = Path;

                result = implementationAction.Execute();

                // The check uses the delegated action's own state, and the exception message names
                // the concrete type that was chosen.
                if (result.State != ResultState.Success)
                {
                    throw new InternalActionException(string.Format(Properties.Resources.InternalActionException, implementationAction.GetType().Name));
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
