using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    ///     Represents the result of a <see cref="DistributeFileInstallAction" /> execution.
    /// </summary>
    public class DistributeFileResult : RemoteActionResult
    {
        /// <summary>
        ///     Gets or sets the destination path of the distributed fle.
        /// </summary>
        /// <value>The destination path of the distributed fle.</value>
        public string DestinationFilePath { get; set; }
    }
}
