/*
 * Picks the NFS share check that fits the target's operating system version and runs it. Execute
 * asks SystemVersionPrerequisite for the machine version, then delegates to
 * NfsShareMsftPrerequisite or NfsShareMsnfsPrerequisite with the same computer, credential, name
 * and path, and returns that delegate's result unchanged.
 */
using System;
using System.Collections.Generic;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

using System.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the for NFS share prerequisite.
    /// </summary>
    public class NfsSharePrerequisite : __NfsSharePrerequisite
    {
        #region - Execution -

        public override NfsShareResult Execute()
        {
            // The base result is not used; the returned result comes entirely from the delegate.
            base.Execute();

            NfsShareResult result;
            try
            {
                // Only ActualVersion of the version check's result is read below.
                var versionPrerequisite = new SystemVersionPrerequisite { ComputerName = this.ComputerName, Credential = this.Credential, Versions = new List<FullVersion> { new FullVersion() } };

                var versionResult = versionPrerequisite.Execute();

                __NfsSharePrerequisite prerequisite;
                // Versions above 6.1.7601 use the MSFT class; 6.1.7601 or lower use MSNFS. Version
                // ordering treats an undefined component as lower than zero, so 6.1.7601.0 already
                // counts as greater.
                if (versionResult.ActualVersion.Version > new Version(6, 1, 7601))
                {
                    prerequisite = new NfsShareMsftPrerequisite();
                }
                else
                {
                    prerequisite = new NfsShareMsnfsPrerequisite();
                }

                // Only these four settings carry over to the delegate.
                prerequisite.ComputerName = this.ComputerName;
                prerequisite.Credential = this.Credential;
                prerequisite.Name = this.Name;
                prerequisite.Path = this.Path;

                result = prerequisite.Execute();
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
