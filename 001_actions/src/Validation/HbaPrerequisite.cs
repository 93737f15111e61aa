using System;
using System.Linq;
using System.Collections.Generic;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

using EvveVex.Integrations.Common.Net;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the HBA result.
    /// </summary>
    public class HbaResult : RemotePrerequisiteResult
    {
        /// <summary>
        /// Gets or sets the actual total port count of the system.
        /// </summary>
        public int ActualFCPortCount { get; set; }
        /// <summary>
        /// Gets or sets the actual NIC port count of the system.
        /// </summary>
        public int ActualNICPortCount { get; set; }
        /// <summary>
        /// Gets or sets the actual Fibre Channel plus NIC port count of the system.
        /// </summary>
        public int ActualTotalPortCount { get; set; }
    }

    /// <summary>
    /// Defines the HBA prerequisite.
    /// </summary>
    public class HbaPrerequisite : RemotePrerequisite<HbaResult>
    {
        /// <summary>
        /// Gets or sets the required Fibre Channel port count.
        /// </summary>
        public int FCPortCount { get; set; }
        /// <summary>
        /// Gets or sets the required NIC port count.
        /// </summary>
        public int NICPortCount { get; set; }
        /// <summary>
        /// Gets or sets the required total port count.
        /// </summary>
        public int TotalPortCount { get; set; }

        public override bool ValidateParameters()
        {
            bool rtnValid = base.ValidateParameters();

            try
            {
                if (this.FCPortCount < 0)
                {
                    throw new ActionParameterException(@"Parameter: FCPortCount");
                }

                if (this.NICPortCount < 0)
                {
                    throw new ActionParameterException(@"Parameter: NICPortCount");
                }

                int hbaCount = (this.FCPortCount + this.NICPortCount);

                if (this.TotalPortCount < 1 || hbaCount > this.TotalPortCount)
                {
                    throw new ActionParameterException(@"Parameter: TotalPortCount");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return rtnValid;
        }

        public override HbaResult Execute()
        {
            HbaResult result = base.Execute() ?? new HbaResult();

            try
            {
                List<IHostPort> ports = HostContext.GetHostPort(this.ComputerName, this.Credential).ToList();

                var nicCount = ports.OfType<iSCSIPort>().Count();
                var fcCount = ports.OfType<FCPort>().Count();
                var totalCount = nicCount + fcCount;

                if (nicCount >= this.NICPortCount && fcCount >= this.FCPortCount && totalCount >= this.TotalPortCount)
                {
                    result.State = ResultState.Ok;
                }

                result.ActualFCPortCount = fcCount;
                result.ActualNICPortCount = nicCount;
                result.ActualTotalPortCount = fcCount + nicCount;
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
