/*
 * Checks on a remote machine, over WMI, whether the cmdlets DLL in the product's install folder
 * can be deleted, and then puts it back. It reads the install path from the remote 64-bit registry
 * through StdRegProv and confirms the DLL exists with a CIM_DataFile query. It then copies the DLL
 * to a _backup file, renames the original to a _rename file and tries to delete that. A finally
 * block restores the original name when the rename happened and removes both side files. The
 * result is Ok only when the delete succeeded and the backup was restored; a failed copy, rename
 * or restore throws, and the outer catch logs it.
 */
using System;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    using Properties;

    public class DllUsedPrerequisite : RemotePrerequisite<RemotePrerequisiteResult>
    {
        private const string dllName = "EvveVex.Executive.Cmdlets.dll";

        public string ProductName { get; set; }

        public override RemotePrerequisiteResult Execute()
        {
            // Every exit below that does not throw assigns State: Error on the two early returns
            // and Ok or Error at the end.
            var res = base.Execute() ?? new RemotePrerequisiteResult();

            var conOptions = new ConnectionOptions();
            // Credentials are applied only when a user name is given; otherwise the WMI connection
            // uses the caller's own identity.
            if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
            {
                conOptions.Username = Credential.UserName;
                conOptions.Password = Credential.Password;
            }

            string connectionString = string.Format("\\\\{0}\\root\\cimv2", ComputerName);

            try
            {
                var scope = new ManagementScope(connectionString, conOptions);
                // These two context values make WMI use the 64-bit provider, so StdRegProv reads
                // the 64-bit registry view rather than a redirected one, and the required flag
                // makes the call fail instead of falling back.
                scope.Options.Context.Add("__ProviderArchitecture", 64);
                scope.Options.Context.Add("__RequiredArchitecture", true);
                scope.Connect();

                string installPath = null;

                using (var regProv = new ManagementClass(scope, new ManagementPath("StdRegProv"), null))
                {
                    var proxy = new StdRegProvProxy(regProv);
                    // Each level is enumerated before it is read, so a missing key or value leaves
                    // installPath null instead of making the read fail; all three comparisons
                    // ignore case.
                    if (proxy.EnumKey("SOFTWARE").Contains("EvveVex", StringComparer.OrdinalIgnoreCase) &&
                        proxy.EnumKey(@"SOFTWARE\Evvevex").Contains("SANsymphony", StringComparer.OrdinalIgnoreCase) &&
                        proxy.EnumValues(@"SOFTWARE\Evvevex\SANsymphony").Contains("InstallPath", StringComparer.OrdinalIgnoreCase))
                    {
                        installPath = proxy.GetStringValue(@"SOFTWARE\Evvevex\SANsymphony", "InstallPath");
                    }
                }
                // If no install path was found, the result is Error and no file is touched.
                if (string.IsNullOrWhiteSpace(installPath))
                {
                    res.State = ResultState.Error;
                    return res;
                }

                // WQL string literals need doubled backslashes: an install path C:\P gives Name =
                // 'C:\\P\\EvveVex.Executive.Cmdlets.dll'.
                var query = new ObjectQuery(string.Format("SELECT * FROM CIM_DataFile Where Name = '{0}\\\\{1}'", installPath.Replace(@"\", @"\\"), dllName));
                var searcher = new ManagementObjectSearcher(scope, query);
                var dllList = searcher.Get();

                // A missing DLL is reported as Error before anything is copied or renamed.
                if (dllList.Count == 0)
                {
                    res.State = ResultState.Error;
                    return res;
                }

                var path = new ManagementPath { RelativePath = string.Format("CIM_DataFile.Name='{0}\\\\{1}'", installPath.Replace(@"\", @"\\"), dllName) };
                var managementObject = new ManagementObject(scope, path, null);

                // Three paths in the install folder: the DLL itself, a _backup copy that later
                // replaces it, and a _rename name that the original is moved to before deletion.
                string src = string.Format(@"{0}\{1}", installPath, dllName);
                string dest = string.Format(@"{0}\{1}_backup", installPath, dllName);
                string destrename = string.Format(@"{0}\{1}_rename", installPath, dllName);

                // The flags record whether each step succeeded, and the uint codes keep the WMI
                // return values for the error message. They are declared outside the try so that
                // the finally block and the check below can read them.
                bool isCopied = false;
                bool isRenamed = false;
                bool isDeleted = false;
                bool isRestored = false;

                uint returnCopy = 0;
                uint returnRename = 0;
                uint returnDelete = 0;
                uint returnRestore = 0;

                try
                {
                    // copy cmdlets dll to new file :
                    if (WmiFileHelper.FileExist(scope, destrename))
                    {
                        // Leftover _rename and _backup files from an earlier run are removed first
                        // so the copy and rename have free targets; the return codes of these
                        // deletes are ignored.
                        uint returnDeletePrev;
                        WmiFileHelper.FileDelete(scope, destrename, out returnDeletePrev);
                    }

                    if (WmiFileHelper.FileExist(scope, dest))
                    {
                        uint returnDeletePrev;
                        WmiFileHelper.FileDelete(scope, dest, out returnDeletePrev);
                    }

                    // The rename runs only after a good copy, so the original is never moved away
                    // without a backup. The delete of the renamed file is tried whatever the
                    // rename returned.
                    isCopied = WmiFileHelper.FileCopy(scope, src, dest, out returnCopy);

                    //remame original cmdlets dll :
                    isRenamed = isCopied && WmiFileHelper.FileRename(scope, src, destrename, out returnRename);

                    //delete renamed original cmdlets dll :
                    isDeleted = WmiFileHelper.FileDelete(scope, destrename, out returnDelete);

                }
                finally
                {
                    // Delete failed: the original still sits under the _rename name, so it is
                    // renamed back to the DLL's name.
                    if (isCopied && isRenamed && !isDeleted)
                    {
                        isRestored = WmiFileHelper.FileRename(scope, destrename, src, out returnRestore);
                    }

                    // Delete succeeded: the _backup copy is renamed into the original's place.
                    if (isCopied && isRenamed && isDeleted)
                    {
                        isRestored = WmiFileHelper.FileRename(scope, dest, src, out returnRestore);
                    }
                    // clean :
                    if (WmiFileHelper.FileExist(scope, destrename))
                    {
                        // Cleanup removes whichever side files remain, including the backup when
                        // it was not used for the restore; failures here are ignored.
                        uint returnDeleteFin;
                        WmiFileHelper.FileDelete(scope, destrename, out returnDeleteFin);
                    }

                    if (WmiFileHelper.FileExist(scope, dest))
                    {
                        uint returnDeleteFin;
                        WmiFileHelper.FileDelete(scope, dest, out returnDeleteFin);
                    }
                }

                // Copy, rename and restore must all succeed, or this throws. A DLL that was
                // restored without being deleted passes this check but ends as Error below. For
                // example, copy ok, rename ok, delete failed and restore ok gives State Error
                // without an exception, while copy ok and rename failed throws.
                if (!((isCopied && isRenamed && isDeleted && isRestored) || (isCopied && isRenamed && !isDeleted && isRestored)))
                {
                    // The message joins one resource text per failed step, each with its WMI
                    // return code and paths. isRestored is false whenever the copy or rename
                    // failed, so those cases list the restore as well.
                    string error = "";

                    if (!isCopied)
                    {
                        error += string.Format(Resources.DllUsedPrerequisite_CantCopyFile, returnCopy, src, dest);
                    }
                    if (!isRenamed)
                    {
                        error += string.Format(Resources.DllUsedPrerequisite_CantRenameFile, returnRename, src, destrename);
                    }
                    if (!isRestored)
                    {
                        error += string.Format(Resources.DllUsedPrerequisite_CantRestoreFile, returnRestore, src, dest);
                    }

                    throw new Exception(error);
                }

                // This is reached only after a restore. Ok means the DLL could be deleted; Error
                // means it could not.
                res.State = isCopied && isRenamed && isDeleted && isRestored ? ResultState.Ok : ResultState.Error;
            }
            catch (Exception ex)
            {
                // Every failure, including the step error thrown above, is logged and rethrown to
                // the caller.
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }
    }
}
