using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using EvveVex.SmartDeployment.Engine.Model.Config;
using EvveVex.SmartDeployment.Engine.Model.Depot;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Engine.Model
{
    /// <summary>
    /// Template base.
    /// </summary>
    public abstract class TemplateBase : StorableCollection
    {
        /// <summary>
        /// Actions and steps (without methods)
        /// </summary>
        public readonly NTree<Step> Steps = new NTree<Step>();

        /// <summary>
        /// These are all actions of the template. StepActionMap resolves action names against this
        /// same tree.
        /// </summary>
        public readonly NTree<Action> Actions = new NTree<Action>();

        /// <summary>
        /// Step - action map
        /// </summary>
        public readonly StepActionMap StepActionMap;

        /// <summary>
        /// This is typed as object, so any user has to cast it to the expected type.
        /// </summary>
        public object Engine;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected TemplateBase()
        {
            // The map is built here rather than in a field initializer, because initializers
            // cannot reference other instance fields. Steps and Actions are already assigned when
            // this runs.
            StepActionMap = new StepActionMap(Steps, Actions);
        }

        /// <summary>
        /// Gets the collection of storable objects.
        /// </summary>
        public override List<IStorableContainer> Collection
        {
            get
            {
                // The order matters. Steps and Actions must be restored before StepActionMap,
                // which looks up their names while reading. A new list is built on every call, and
                // Configuration is included even if it was never set.
                return new List<IStorableContainer>
                {
                    Steps,
                    Actions,
                    StepActionMap,
                    Configuration
                };
            }
        }

        /// <summary>
        /// Template's engine configuration (depends on template settings).
        /// </summary>
        public ConfigurationBase Configuration { get; set; }

        /// <summary>
        /// Gets the display name for the template.
        /// </summary>
        public virtual string Caption => TemplateMetadata.Caption;

        /// <summary>
        /// Gets or sets the template metadata.
        /// </summary>
        public TemplateMetadata TemplateMetadata { get; set; }

        /// <summary>
        /// Gets a value indicating whether all actions in the template succeeded.
        /// </summary>
        public bool Completed => StepActionMap.Where(t => t.Item2.Data is OperationAction)
                                              .Select(t => (OperationAction)t.Item2.Data)
                                              .All(a => a.IsSuccessful);

        /// <summary>
        /// Sets a method implementation of an action.
        /// </summary>
        /// <param name="actionKey">Key of the action</param>
        /// <param name="method">Method</param>
        private void setMethod(string actionKey, OperationAction.MethodDelegate method, OperationActionMethodType methodType = OperationActionMethodType.Main)
        {
            ((OperationAction)Actions[actionKey].Data).Methods[methodType] = method;
        }

        /// <summary>
        /// Sets a method implementation of an action.
        /// </summary>
        /// <param name="actionKey">Key of the action</param>
        /// <param name="method">Method</param>
        private void setMethod(string actionKey, OperationAction.MethodSimpleDelegate method, OperationActionMethodType methodType = OperationActionMethodType.Main)
        {
            // This adapts the one-argument delegate to the two-argument form by ignoring the
            // second argument.
            setMethod(actionKey, (parent, e) => method(parent), methodType);
        }

        /// <summary>
        /// Sets up the action methods with a common check method.
        /// </summary>
        /// <param name="actionKey">Key of the action</param>
        /// <param name="method">Method</param>
        /// <param name="check">Check method</param>
        public void SetMethodWithCheck(string actionKey, OperationAction.MethodSimpleDelegate method, OperationAction.MethodSimpleDelegate check)
        {
            // The same check is installed both before and after the main method. Each call
            // replaces whatever was already set for these slots. The action must already exist in
            // Actions and hold an OperationAction, or the lookup or cast throws.
            setMethod(actionKey, check, OperationActionMethodType.PreCheck);
            setMethod(actionKey, check, OperationActionMethodType.PostCheck);
            setMethod(actionKey, method, OperationActionMethodType.Main);
        }

        /// <summary>
        /// Sets the main method implementation of an action.
        /// </summary>
        /// <param name="actionKey">Key of the action</param>
        /// <param name="method">Method</param>
        public void SetMethod(string actionKey, OperationAction.MethodDelegate method)
        {
            // This replaces any main method already set for the action.
            setMethod(actionKey, method, OperationActionMethodType.Main);
        }

        /// <summary>
        /// Sets the main method implementation of an action.
        /// </summary>
        /// <param name="actionKey">Key of the action</param>
        /// <param name="method">Method</param>
        public void SetMethod(string actionKey, OperationAction.MethodSimpleDelegate method)
        {
            setMethod(actionKey, method, OperationActionMethodType.Main);
        }

        /// <summary>
        /// Sets the main method implementation of several actions.
        /// </summary>
        /// <param name="actionKeys">Keys of the actions</param>
        /// <param name="method">Method</param>
        public void SetMethod(IEnumerable<string> actionKeys, OperationAction.MethodSimpleDelegate method)
        {
            // If one key fails, the exception stops the loop, and the keys before it keep their
            // new method.
            foreach (var actionKey in actionKeys)
                SetMethod(actionKey, method);
        }

        /// <summary>
        /// Sets up the action methods with a common check method.
        /// </summary>
        /// <param name="actionKeys">Keys of the actions</param>
        /// <param name="method">Method</param>
        /// <param name="check">Check method</param>
        public void SetMethodWithCheck(IEnumerable<string> actionKeys, OperationAction.MethodSimpleDelegate method, OperationAction.MethodSimpleDelegate check)
        {
            // If one key fails, the keys before it keep their new methods and check.
            foreach (var actionKey in actionKeys)
                SetMethodWithCheck(actionKey, method, check);
        }

        /// <summary>
        /// Sets the after reboot method implementation of an action.
        /// </summary>
        /// <param name="actionKey">Key of the action</param>
        /// <param name="afterRebootMethod">Method</param>
        public void SetAfterRebootMethod(string actionKey, OperationAction.MethodSimpleDelegate afterRebootMethod)
        {
            // Only the AfterReboot slot is replaced; the main and check methods stay as they were.
            setMethod(actionKey, afterRebootMethod, OperationActionMethodType.AfterReboot);
        }
        /// <summary>
        /// Sets the after reboot method implementation of several actions.
        /// </summary>
        /// <param name="actionKeys">Keys of the actions</param>
        /// <param name="afterRebootMethod">Method</param>
        public void SetAfterRebootMethod(IEnumerable<string> actionKeys, OperationAction.MethodSimpleDelegate afterRebootMethod)
        {
            // If one key fails, the keys before it keep their new after-reboot method.
            foreach (var actionKey in actionKeys)
                SetAfterRebootMethod(actionKey, afterRebootMethod);
        }

        /// <summary>
        /// A virtual method, which is invoked when immediate template shutdown is requested.
        /// </summary>
        public virtual void OnStop() { }
    }
}
