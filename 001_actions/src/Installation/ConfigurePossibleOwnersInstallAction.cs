using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using Environment = System.Environment;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    ///     Represents the result of a <see cref="ConfigurePossibleOwnersInstallAction" /> execution.
    /// </summary>
    public class ConfigurePossibleOwnersResult : RemotePrerequisiteResult
    {
    }

    /// <summary>
    ///     Represents an action that configures owners, eligible for hosting a disk (ie. Preventing Advanced Format disk corruption).
    /// </summary>
    public class ConfigurePossibleOwnersInstallAction : RemotePrerequisite<ConfigurePossibleOwnersResult>
    {
        #region Properties
        /// <summary>
        ///     Gets or sets the cluster disk ID.
        /// </summary>
        /// <value>
        ///     The cluster disk ID.
        /// </value>
        public string ClusterDiskId { get; set; }

        /// <summary>
        ///     Gets or sets the possible owners.
        /// </summary>
        /// <value>
        ///     The possible owners.
        /// </value>
        public string[] PossibleOwners { get; set; }
        #endregion

        #region ActionBase Implementation
        /// <summary>
        ///     Validates the configured parameters and throws an exception if the configuration is invalid;
        ///     otherwise, passes.
        /// </summary>
        /// <returns>A Boolean identifying whether the operation occurred as expected.</returns>
        /// <exception cref="ActionParameterException">Thrown when the action has missing or invalid configuration.</exception>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.ClusterDiskId))
                {
                    throw new ActionParameterException("Parameter: ResourceName");
                }
                // Null, empty or blank owners are rejected here because Execute removes every
                // current owner missing from this list, so an empty list would strip the disk of
                // all possible owners.
                if (this.PossibleOwners == null || this.PossibleOwners.Length == 0 || this.PossibleOwners.Any(string.IsNullOrWhiteSpace))
                {
                    throw new ActionParameterException($"Parameter: {nameof(this.PossibleOwners)}");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        ///     Executes the action using the configured parameters.
        /// </summary>
        /// <returns>The execution result.</returns>
        public override ConfigurePossibleOwnersResult Execute()
        {
            var result = base.Execute() ?? new ConfigurePossibleOwnersResult();
            try
            {
                var cluster = ClusterContext.Get(this.ComputerName, this.Credential, false);
                if (cluster == null)
                {
                    // A missing cluster context is treated as a failure: the catch below logs it
                    // and rethrows, so Passed is never reported without a cluster.
                    throw new NullReferenceException();
                }
                // Only the first storage group is searched. First throws InvalidOperationException
                // when there is no storage group or no disk with this ID; the ID match ignores
                // case.
                var disk = cluster.Groups
                                    .First(g => g.Type == ClusterGroupType.Storage)
                                    .Resources
                                    .OfType<ClusterDisk>()
                                    .First(d => d.Id.Equals(this.ClusterDiskId, StringComparison.OrdinalIgnoreCase));
                // This snapshot is taken once, before any change, and both loops below compare
                // against it.
                var currentPossibleOwners = ClusterContext.GetPossibleOwners(this.ComputerName, this.Credential, disk);
                // Missing owners are added before extra ones are removed. Since the requested list
                // is non-empty, the owner set never drops to empty partway through.
                foreach (var possibleOwner in this.PossibleOwners)
                {
                    if (!currentPossibleOwners.Contains(possibleOwner, StringComparer.OrdinalIgnoreCase))
                    {
                        ClusterContext.AddPossibleOwner(this.ComputerName, this.Credential, disk, possibleOwner);
                    }
                }
                // After this loop the owners equal the requested set, compared case-insensitively.
                // Owners already present are neither re-added nor removed.
                foreach (var possibleOwner in currentPossibleOwners)
                {
                    if (!this.PossibleOwners.Contains(possibleOwner, StringComparer.OrdinalIgnoreCase))
                    {
                        ClusterContext.RemovePossibleOwner(this.ComputerName, this.Credential, disk, possibleOwner);
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Passed;
            return result;
        }
        #endregion
    }
}
