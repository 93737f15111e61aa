using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the pool result.
    /// </summary>
    public class PoolReclaimResult : ExecutivePrerequisiteResult
    {
    }
}
