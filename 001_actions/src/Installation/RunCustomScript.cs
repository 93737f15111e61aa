/*
 * Holds a remote action's outcome: a numeric return code and whether a reboot is needed.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;


namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class RunCustomScriptInstallResult : RemoteActionResult
    {
        public UInt32 ReturnCode { get; set; }

        public bool RebootRequired { get; set; }

    }
}
