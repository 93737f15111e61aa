/*
 * Works on a single file on a remote machine through the WMI CIM_DataFile instance in a given
 * ManagementScope. Each operation builds a ManagementObject bound to the file's path. It then
 * either reads the object's class path to test existence, or invokes the Rename, Copy or Delete
 * method and reads its returnValue, which is passed out and compared with zero.
 */
using System;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class WmiFileHelper
    {
        static ManagementObject GetManagementObject(ManagementScope scope, string sourceFilename)
        {
            try
            {
                ManagementPath mgmtPath = new ManagementPath();
                // WMI object paths need backslashes doubled and single quotes escaped inside the
                // quoted key, so C:\a\b.txt becomes CIM_DataFile.Name='C:\\a\\b.txt'.
                mgmtPath.RelativePath = string.Format("CIM_DataFile.Name='{0}'", sourceFilename.Replace("\\", "\\\\").Replace("'", "\\'"));

                // Constructing the object does not yet contact WMI; binding happens on first use,
                // so a missing file surfaces in the caller, not here.
                return new ManagementObject(scope, mgmtPath, null);
            }
            catch (Exception)
            {
                return null;
            }
        }



        public static bool FileExist(ManagementScope scope, string sourceFilename)
        {
            try
            {
                // Reading ClassPath forces the object to bind. A missing file or an unreachable
                // scope throws, and that is turned into false.
                return GetManagementObject(scope, sourceFilename).ClassPath != null ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when returnValue is zero, and the WMI code is passed out through
        /// returnValue either way. Exceptions from binding or invoking propagate to the caller.
        /// </summary>
        public static bool FileRename(ManagementScope scope, string sourceFilename, string destinationFileName, out uint returnValue)
        {
            returnValue = 0;

            var mgmtObj = GetManagementObject(scope, sourceFilename);

            ManagementBaseObject methodParams = mgmtObj.GetMethodParameters("Rename");
            methodParams["FileName"] = destinationFileName;

            ManagementBaseObject outParams = mgmtObj.InvokeMethod("Rename", methodParams, null);
            returnValue = (UInt32)outParams["returnValue"];

            return outParams != null && returnValue == 0;
        }

        /// <summary>
        /// Copy follows the same pattern as FileRename: FileName carries the destination path, and
        /// zero in returnValue means the copy succeeded.
        /// </summary>
        public static bool FileCopy(ManagementScope scope, string sourceFilename, string destinationFileName, out uint returnValue)
        {
            returnValue = 0;

            var mgmtObj = GetManagementObject(scope, sourceFilename);

            ManagementBaseObject methodParams = mgmtObj.GetMethodParameters("Copy");
            methodParams["FileName"] = destinationFileName;

            ManagementBaseObject outParams = mgmtObj.InvokeMethod("Copy", methodParams, null);
            returnValue = (UInt32)outParams["returnValue"];

            return outParams != null && returnValue == 0;
        }

        /// <summary>
        /// Delete takes no input parameters, so null is passed in their place. The result is read
        /// the same way as in FileRename and FileCopy.
        /// </summary>
        public static bool FileDelete(ManagementScope scope, string sourceFilename, out uint returnValue)
        {
            returnValue = 0;

            var mgmtObj = GetManagementObject(scope, sourceFilename);
            ManagementBaseObject outParams = mgmtObj.InvokeMethod("Delete", null, null);
            returnValue = (UInt32)outParams["returnValue"];

            return outParams != null && returnValue == 0;
        }
    }
}
