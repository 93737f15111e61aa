/*
 * Restores a file from its update backup, which sits beside the file under the same name plus
 * "_sdw_update_backup" and replaces the original. The replace runs as a delegate handed to
 * ImpersonateRunInstallAction together with Credential. Failures are logged and rethrown.
 */
using System;
using System.IO;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class RestoreFileInstallAction :
        ExecutiveFileInstallAction<RemoteActionResult>
    {
        public override RemoteActionResult Execute()
        {
            var result = base.Execute() ?? new RemoteActionResult();

            try
            {
                var fileInfo = new FileInfo(GetFullFilePath());
                var backupInfo = new FileInfo(Path.Combine(fileInfo.DirectoryName,
                                                           $"{fileInfo.Name}_sdw_update_backup"));

                // With a null backup name the replaced original is not kept, and the backup file
                // itself is moved onto the original path.
                System.Action action = () => backupInfo.Replace(fileInfo.FullName, null);

                new ImpersonateRunInstallAction()
                {
                    Delegate = action,
                    Credential = Credential
                }.Execute();
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Complete;
            return result;
        }
    }
}
