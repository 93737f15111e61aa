/*
 * Polls a remote machine over a management connection until a storage disk with the given unique
 * ID appears or a timeout runs out. ValidateParameters should run first: it requires DriveId and
 * resets a non-positive Timeout to the default. Execute then lists MSFT_Disk instances, repeats
 * the query every ten seconds, and sets Success on the first match.
 */
using System;
using System.Linq;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class DiskReenumeratePrerequisiteResult : RemoteActionResult
    {

    }

    public class DiskReenumeratePrerequisite : RemoteAction<DiskReenumeratePrerequisiteResult>
    {
        /// <summary>
        /// Three minutes, expressed in milliseconds.
        /// </summary>
        private const int DefaultTimeOut = 3 * 60 * 1000;

        public DiskReenumeratePrerequisite()
        {
            this.Timeout = DefaultTimeOut;
        }

        /// <summary>
        /// In milliseconds. Zero or a negative value is replaced by the default in
        /// ValidateParameters.
        /// </summary>
        public int Timeout
        {
            get;
            set;
        }

        public string DriveId
        {
            get;
            set;
        }

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();
            if (string.IsNullOrEmpty(DriveId))
                throw new ActionParameterException("Parameter: DriveId");
            if (this.Timeout <= 0)
                this.Timeout = DefaultTimeOut;
            return result;
        }

        public override DiskReenumeratePrerequisiteResult Execute()
        {
            DiskReenumeratePrerequisiteResult result = base.Execute() ?? new DiskReenumeratePrerequisiteResult();
            try
            {
                var service = ManagementProxy.Connect(ComputerName, Credential);
                var startTime = DateTime.Now;
                do
                {
                    // DriveId.Equals is an ordinal, case-sensitive comparison against each disk's
                    // UniqueId.
                    var deviceDisk = service.GetInstances<MSFT_Disk>().FirstOrDefault(disk => DriveId.Equals(disk.UniqueId));

                    if (deviceDisk != null)
                    {
                        result.State = ResultState.Success;
                        break;
                    }

                    // Waits ten seconds between queries. The loop continues while elapsed time is
                    // below Timeout plus ten seconds, so with the default 180000 ms it keeps
                    // polling for up to about 190 seconds. A disk that never appears leaves the
                    // state unchanged rather than raising an error.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));
                } while ((DateTime.Now - startTime) < TimeSpan.FromMilliseconds(this.Timeout) + TimeSpan.FromSeconds(10));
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
