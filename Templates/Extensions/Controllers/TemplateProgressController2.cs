using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using EvveVex.SmartDeployment.Engine.Model;
using Action = EvveVex.SmartDeployment.Engine.Model.Action;

namespace EvveVex.SmartDeployment.Extensions.Controllers
{
    /// <summary>
    /// Raised when another action of the template starts.
    /// </summary>
    public delegate void TaskChangedEventHandler(string taskName);

    /// <summary>
    /// Raised when the progress of the running step changes (0 to 100).
    /// </summary>
    public delegate void ProgressChangedEventHandler(double progress);

    /// <summary>
    /// One branch of a parallel step: the actions under one container action (one server).
    /// </summary>
    public class ParallelTask
    {
        private readonly List<OperationAction> _actions;

        internal ParallelTask(string name, IEnumerable<OperationAction> actions)
        {
            Name = name;
            _actions = actions.ToList();
        }

        /// <summary>
        /// Gets the branch name (the container action's caption).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the share of the branch's actions that are completed (0 to 100).
        /// </summary>
        public double Progress => _actions.Count == 0 ? 100 : 100.0 * _actions.Count(a => a.Status == OperationActionStatus.Completed) / _actions.Count;

        /// <summary>
        /// Gets the first failed action, else the running or last completed one, else the first one.
        /// </summary>
        public OperationAction LastRunningOrFirstFailedAction =>
            _actions.FirstOrDefault(a => a.IsBad)
            ?? _actions.LastOrDefault(a => a.Status == OperationActionStatus.InProgress)
            ?? _actions.LastOrDefault(a => a.Status == OperationActionStatus.Completed)
            ?? _actions.FirstOrDefault();
    }

    /// <summary>
    /// Reports the progress of a template's steps: the action that starts, the share of the step done, and, for a
    /// parallel step, each branch.
    /// </summary>
    public class TemplateProgressController2
    {
        private readonly TemplateControllerBase _templateController;
        private readonly object _lock = new object();
        private NTree<Step> _parallelStep;

        /// <summary>
        /// Creates a progress controller of <paramref name="templateController"/>'s template.
        /// </summary>
        /// <param name="templateController">The template controller</param>
        public TemplateProgressController2(TemplateControllerBase templateController)
        {
            _templateController = templateController;
            templateController.EngineController.ActionStarting += ActionStarting;
            templateController.EngineController.ActionCompleted += ActionCompleted;
        }

        /// <summary>
        /// Raised when another action of the template starts, with its caption.
        /// </summary>
        public event TaskChangedEventHandler TaskChanged;

        /// <summary>
        /// Raised when an action of the running step completes, with the share of the step done.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Gets the branches of the last parallel step.
        /// </summary>
        public ParallelTask[] ParallelTasks
        {
            get
            {
                lock (_lock)
                {
                    if (_parallelStep == null)
                        return new ParallelTask[0];
                    return Template.StepActionMap.GetActions(_parallelStep)
                        .Where(n => n.Data is OperationAction)
                        .GroupBy(n => n.Parent)
                        .Select(g => new ParallelTask(g.Key.Data?.Caption ?? g.Key.Name, g.Select(n => (OperationAction)n.Data)))
                        .ToArray();
                }
            }
        }

        private TemplateBase Template => _templateController.Template;

        /// <summary>
        /// Clears the execution history: no step is running and no parallel branch is shown.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _parallelStep = null;
            }
        }

        private NTree<Step> StepOf(NTree<Action> action)
        {
            return Template.StepActionMap.GetSteps(action).FirstOrDefault();
        }

        private void ActionStarting(NTree<Action> action)
        {
            var step = StepOf(action);
            if (step == null)
                return;
            if (step.Data.Parallel)
            {
                lock (_lock)
                    _parallelStep = step;
            }
            TaskChanged?.Invoke(action.Data.Caption);
        }

        private void ActionCompleted(NTree<Action> action, OperationActionResult result)
        {
            var step = StepOf(action);
            if (step == null)
                return;
            var actions = Template.StepActionMap.GetActions(step).Select(n => n.Data).OfType<OperationAction>().ToList();
            ProgressChanged?.Invoke(100.0 * actions.Count(a => a.Status == OperationActionStatus.Completed) / actions.Count);
        }
    }
}
