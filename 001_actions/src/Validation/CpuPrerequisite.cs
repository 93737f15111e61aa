/*
 * Checks that the machine at ComputerName has at least CpuCount logical processors. It reads
 * Win32_ComputerSystem over WMI, using Credential when a user name is given. ValidateParameters
 * rejects a CpuCount below 1. Execute records the actual count whether or not the check passes,
 * and errors are logged and rethrown.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

using Management = System.Management;


namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class CpuResult : RemotePrerequisiteResult
    {
        #region Properties

        public long ActualCpuCount { get; set; }

        #endregion
    }

    public class CpuPrerequisite : RemotePrerequisite<CpuResult>
    {
        #region Data

        /// <summary>
        /// The {0} placeholder receives ComputerName, giving a remote root\cimv2 namespace path.
        /// </summary>
        private const string WMI_SCOPE = @"\\{0}\root\cimv2";

        #endregion

        #region Properties

        public long CpuCount { get; set; }

        #endregion

        #region Overrides of RemotePrerequisite<CpuResult>

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // Zero and negative counts are rejected, because any machine would pass them.
                if (CpuCount < 1)
                {
                    throw new ActionParameterException("Parameter: CpuCount");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        public override CpuResult Execute()
        {
            CpuResult result = base.Execute() ?? new CpuResult();

            Management.ConnectionOptions cnxOptions = new Management.ConnectionOptions();

            // A username and password are set only when a user name is present. Otherwise
            // ConnectionOptions keeps its default of connecting as the current identity.
            if (Credential != null &&
                !String.IsNullOrWhiteSpace(Credential.UserName))
            {
                cnxOptions.Username = Credential.UserName;
                cnxOptions.Password = Credential.Password;
            }

            string scopePath = String.Format(WMI_SCOPE, ComputerName);

            try
            {
                Management.ManagementScope scope =
                    new Management.ManagementScope(scopePath, cnxOptions);

                scope.Connect();

                using (Management.ManagementClass mgmtClass =
                    new Management.ManagementClass(scope, new Management.ManagementPath("Win32_ComputerSystem"), null))
                {
                    using (Management.ManagementObjectCollection queryCollection =
                        mgmtClass.GetInstances(new Management.EnumerationOptions { EnumerateDeep = true }))
                    {
                        // Win32_ComputerSystem has one instance per machine, so only the first
                        // object is read and the loop breaks after it.
                        foreach (Management.ManagementObject sysInfo in queryCollection.OfType<Management.ManagementObject>())
                        {
                            // Each enumerated object is disposed once it has been read, alongside
                            // the collection and class in the outer using blocks.
                            using (sysInfo)
                            {
                                // WMI returns this property as uint32, so it is unboxed as uint
                                // and then widened into the long comparison and result.
                                uint cpuCount = (uint)sysInfo["NumberOfLogicalProcessors"];

                                if (cpuCount >= CpuCount)
                                {
                                    result.State = ResultState.Success;
                                }

                                // This is recorded even when the check fails. For example, with
                                // CpuCount 8 and 4 logical processors, ActualCpuCount is 4 and the
                                // state is unchanged.
                                result.ActualCpuCount = cpuCount;

                                break;
                            }
                        }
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

        #endregion
    }
}
