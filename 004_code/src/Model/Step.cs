using EvveVex.SmartDeployment.Engine.Common;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Model
{
    /// <summary>
    /// Deployment step.
    /// </summary>
    public class Step : Operation
    {
        /// <summary>
        /// A value indicating whether this step can trigger the execution of actions.
        /// </summary>
        public bool TriggersAction;

        /// <summary>
        /// A value indicating whether this step does not show any page.
        /// </summary>
        public bool NoPage;

        /// <summary>
        /// A value indicating whether the actions defined to this step can be executed in parallel.
        /// </summary>
        public bool Parallel;

        /// <summary>
        /// A value indicating whether the actions defined to this step can be executed at a later deployment time.
        /// </summary>
        public bool TriggersDeferredExecution { get; private set; }

        /// <summary>
        /// A value indicating whether to show standard information about the deployment progress at this step.
        /// </summary>
        public bool ShowProgress { get; set; }

        /// <summary>
        /// Gets or sets an alternative step name that will be displayed on the summary page.
        /// </summary>
        public string SummaryName { get; set; }

        /// <summary>
        /// Serializes this object to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public override void Store(StringBuilder storage)
        {
            // Operation's values are written first. Restore mirrors this by letting base.Restore
            // claim its keys before the step's own keys are tried.
            base.Store(storage);
            StoreValue(storage, "TriggersAction", TriggersAction);
            StoreValue(storage, "NoPage", NoPage);
            StoreValue(storage, "Parallel", Parallel);
            // TriggersDeferredExecution has a private setter, so here it can only be changed by
            // restoring stored data.
            StoreValue(storage, "TriggersDeferredExecution", TriggersDeferredExecution);
            StoreValue(storage, "ShowProgress", ShowProgress);
            StoreString(storage, "SummaryName", SummaryName);
        }

        /// <summary>
        /// Restores a serialized value.
        /// </summary>
        /// <param name="name">The value identifier</param>
        /// <param name="value">The serialized value</param>
        /// <returns>True if <paramref name="name"/> was set, false if not</returns>
        public override bool Restore(string name, string value)
        {
            // A key the base class accepts is never matched below. Step keys must not reuse
            // Operation keys such as "Title" or "Tag".
            if (base.Restore(name, value))
                return true;

            switch (name)
            {
                case "TriggersAction":
                    // RestoreValue<bool> reads back the text that StoreValue wrote. The key names
                    // in Store and Restore must match exactly.
                    TriggersAction = RestoreValue<bool>(value);
                    break;
                case "NoPage":
                    NoPage = RestoreValue<bool>(value);
                    break;
                case "Parallel":
                    Parallel = RestoreValue<bool>(value);
                    break;
                case "TriggersDeferredExecution":
                    TriggersDeferredExecution = RestoreValue<bool>(value);
                    break;
                case "ShowProgress":
                    ShowProgress = RestoreValue<bool>(value);
                    break;
                case "SummaryName":
                    SummaryName = RestoreString(value);
                    break;
                default:
                    // Unknown keys return false so the caller can handle them.
                    return false;
            }

            return true;
        }
    }
}
