/*
 * Base for actions that work on one file. It holds File and extends parameter validation so that
 * an empty or whitespace File raises ActionParameterException after the base checks have run. The
 * exception is logged and rethrown.
 */
using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public abstract class FileInstallAction<T>
        : RemoteAction<T> where T : IRemoteActionResult
    {
        public string File { get; set; }

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();
            try
            {
                if (String.IsNullOrWhiteSpace(this.File))
                {
                    throw new ActionParameterException("Parameter: FilePath");
                }
            }
            catch (Exception ex)
            {
                Common.Logging.DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }
    }
}
