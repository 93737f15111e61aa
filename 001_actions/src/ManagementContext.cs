/*
 * Empty class with a public parameterless constructor and no state.
 */
namespace EvveVex.SmartDeployment.Actions
{
    public class ManagementContext
    {
        public ManagementContext() { }
    }
}
