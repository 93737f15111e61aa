/*
 * Provides a shared base for prerequisites that target a disk by DiskId, optionally on a
 * ServerName, with results that implement IDiskAssignLoopResult. The abstract class adds only
 * parameter validation, requiring a non-blank DiskId. Derived types supply Execute.
 */
using System;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class DiskAssignLoopResult : ExecutivePrerequisiteResult, IDiskAssignLoopResult
    { }

    public abstract class DiskAssignLoopPrerequisite<T> : ExecutivePrerequisite<T>, IDiskAssignLoopPrerequisite<T> where T : IDiskAssignLoopResult
    {
        #region Properties

        public string DiskId { get; set; }
        public string ServerName { get; set; }

        #endregion

        /// <summary>
        /// ServerName is not checked here; only a null, empty or whitespace DiskId throws, and the
        /// exception is logged and rethrown.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (String.IsNullOrWhiteSpace(DiskId))
                {
                    throw new ActionParameterException("Parameter: DiskId");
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

    public class DiskiSCSIAssignLoopResult : DiskAssignLoopResult
    { }
}
