using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Engine.Model.Depot;
using Action = EvveVex.SmartDeployment.Engine.Model.Action;

namespace EvveVex.SmartDeployment.Engine.Workflow
{
    /// <summary>
    /// Raised before an action runs.
    /// </summary>
    public delegate void ActionStartingEventHandler(NTree<Action> action);

    /// <summary>
    /// Raised after an action ran.
    /// </summary>
    public delegate void ActionCompletedEventHandler(NTree<Action> action, OperationActionResult result);

    /// <summary>
    /// The deployment engine: loads the templates of a depot and runs their steps. A step runs the actions the
    /// template's step-action map gives it, each through the <see cref="ActionExecutor"/> (pre-check, main method with
    /// retry, post-check, and the after-reboot method when the action asks for a reboot). In a parallel step the
    /// actions under one container action run in order, and the containers run side by side.
    /// </summary>
    public class WinEngine : IDisposable
    {
        #region Fields

        private CancellationTokenSource _abort = new CancellationTokenSource();
        private int _runningSteps;
        private bool _disposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an engine over the templates of <paramref name="depot"/>.
        /// </summary>
        /// <param name="depot">The template depot</param>
        public WinEngine(TemplateDepot depot)
        {
            Depot = depot;
        }

        #endregion

        #region Properties and events

        /// <summary>
        /// Gets the template depot.
        /// </summary>
        public TemplateDepot Depot { get; }

        /// <summary>
        /// Gets the loaded template: the depot's selection template after <see cref="Start"/>, the selected one after
        /// <see cref="LoadTemplate"/>.
        /// </summary>
        public TemplateBase Template { get; private set; }

        /// <summary>
        /// Gets the selection template loaded by <see cref="Start"/>.
        /// </summary>
        public TemplateBase SelectionTemplate { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a step is running.
        /// </summary>
        public bool IsStepRunning => Volatile.Read(ref _runningSteps) > 0;

        /// <summary>
        /// Gets a value indicating whether the running actions are being aborted.
        /// </summary>
        public bool IsAborting => _abort.IsCancellationRequested;

        /// <summary>
        /// Gets the token that is cancelled when the running actions are aborted.
        /// </summary>
        public CancellationToken AbortToken => _abort.Token;

        /// <summary>
        /// Raised before an action runs.
        /// </summary>
        public event ActionStartingEventHandler ActionStarting;

        /// <summary>
        /// Raised after an action ran.
        /// </summary>
        public event ActionCompletedEventHandler ActionCompleted;

        #endregion

        #region Templates

        /// <summary>
        /// Starts the engine: loads the depot's selection template.
        /// </summary>
        public void Start()
        {
            SelectionTemplate = Depot.SelectionTemplate == null ? null : LoadTemplate(Depot.SelectionTemplate);
        }

        /// <summary>
        /// Creates the template of <paramref name="metadata"/>, fills it from its defaults and makes it the loaded template.
        /// </summary>
        /// <param name="metadata">The template to load</param>
        /// <returns>The loaded template</returns>
        public TemplateBase LoadTemplate(TemplateMetadata metadata)
        {
            var template = metadata.CreateTemplate();
            template.Engine = this;
            template.Default();
            Template = template;
            return template;
        }

        /// <summary>
        /// Stops the engine: aborts the running actions and unloads the templates.
        /// </summary>
        public void Exit()
        {
            AbortActionThreads();
            Template?.OnStop();
            Template = null;
            SelectionTemplate = null;
        }

        #endregion

        #region Steps

        /// <summary>
        /// Runs the step <paramref name="stepName"/> of <paramref name="template"/>.
        /// </summary>
        /// <param name="template">The template</param>
        /// <param name="stepName">The step name</param>
        /// <returns>The step's actions, with their status, result and details</returns>
        public List<OperationAction> RunStep(TemplateBase template, string stepName)
        {
            var step = template.Steps[stepName];
            var nodes = template.StepActionMap.GetActions(step).Where(n => n.Data is OperationAction).ToList();

            Interlocked.Increment(ref _runningSteps);
            try
            {
                if (_abort.IsCancellationRequested)
                    _abort = new CancellationTokenSource();
                var token = _abort.Token;

                foreach (var node in nodes)
                    ((OperationAction)node.Data).Reset();

                if (step.Data.Parallel)
                {
                    var branches = nodes.GroupBy(n => n.Parent).Select(g => Task.Run(() => RunActions(g.ToList(), token))).ToArray();
                    Task.WaitAll(branches);
                }
                else
                {
                    RunActions(nodes, token);
                }
            }
            finally
            {
                Interlocked.Decrement(ref _runningSteps);
            }

            return nodes.Select(n => (OperationAction)n.Data).ToList();
        }

        /// <summary>
        /// Runs actions in order. After a failure only the validation actions still run: they check and change nothing.
        /// </summary>
        private void RunActions(IList<NTree<Action>> nodes, CancellationToken token)
        {
            var failed = false;
            foreach (var node in nodes)
            {
                var action = (OperationAction)node.Data;
                if (token.IsCancellationRequested || failed && !(action is ValidationAction))
                    continue;

                var result = RunAction(node, token);
                failed |= result == OperationActionResult.Failed;
            }
        }

        /// <summary>
        /// Runs one action through the <see cref="ActionExecutor"/>; an abort stops waiting for it and fails it.
        /// </summary>
        private OperationActionResult RunAction(NTree<Action> node, CancellationToken token)
        {
            var action = (OperationAction)node.Data;
            ActionStarting?.Invoke(node);
            action.SetStatus(OperationActionStatus.InProgress);

            var run = token.IsCancellationRequested ? Task.FromCanceled<OperationActionResult>(token) : Task.Run(() =>
            {
                var e = new ActionResultArguments();
                var result = action.Do(e);
                if (result == OperationActionResult.RebootRequested)
                {
                    // The action restarted its machine: run its after-reboot method.
                    action.PrepareReboot();
                    result = action.Do(e);
                }
                return result;
            });

            OperationActionResult actionResult;
            try
            {
                run.Wait(token);
                actionResult = run.Result;
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex.InnerException is OperationCanceledException)
            {
                actionResult = OperationActionResult.Failed;
                action.Details = "Aborted.";
            }
            catch (AggregateException ex)
            {
                DeploymentLog.Write($"Action {action.Caption} failed", ex);
                actionResult = OperationActionResult.Failed;
                action.Details = ex.InnerException?.Message;
            }

            action.SetStatus(OperationActionStatus.Completed, actionResult);
            ActionCompleted?.Invoke(node, actionResult);
            return actionResult;
        }

        /// <summary>
        /// Aborts the running actions: their steps stop waiting for them and fail them, and no further action starts.
        /// </summary>
        public void AbortActionThreads()
        {
            _abort.Cancel();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Aborts the running actions and releases the engine.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            AbortActionThreads();
            _disposed = true;
            _abort.Dispose();
        }

        #endregion
    }
}
