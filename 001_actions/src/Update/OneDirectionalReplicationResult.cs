/*
 * Prerequisite result that carries the replications found invalid, as a list of ReplicationData,
 * together with the base result state.
 */
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class OneDirectionalReplicationResult
        : ExecutivePrerequisiteResult
    {
        public System.Collections.Generic.IList<ReplicationData> InvalidReplications { get; set; }
    }
}
