using System;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Engine.Workflow;

namespace EvveVex.SmartDeployment.Extensions.Controllers
{
    /// <summary>
    /// Drives the engine for the user interface: starts and ends it and runs template steps in the background.
    /// </summary>
    public class EngineController
    {
        /// <summary>
        /// Creates a controller of <paramref name="engine"/>.
        /// </summary>
        /// <param name="engine">The engine</param>
        public EngineController(WinEngine engine)
        {
            Engine = engine;
            Engine.ActionStarting += action => ActionStarting?.Invoke(action);
            Engine.ActionCompleted += (action, result) => ActionCompleted?.Invoke(action, result);
        }

        /// <summary>
        /// Gets the engine.
        /// </summary>
        public WinEngine Engine { get; }

        /// <summary>
        /// Gets a value indicating whether a step is running.
        /// </summary>
        public bool IsStepRunning => Engine.IsStepRunning;

        /// <summary>
        /// Raised before each action of a running step.
        /// </summary>
        public event ActionStartingEventHandler ActionStarting;

        /// <summary>
        /// Raised after each action of a running step.
        /// </summary>
        public event ActionCompletedEventHandler ActionCompleted;

        /// <summary>
        /// Starts the engine.
        /// </summary>
        public void Start()
        {
            Engine.Start();
        }

        /// <summary>
        /// Ends the engine: the running actions are aborted and the templates unloaded.
        /// </summary>
        public void Exit()
        {
            Engine.Exit();
        }

        /// <summary>
        /// Runs the step <paramref name="stepName"/> of <paramref name="template"/> in the background.
        /// </summary>
        /// <param name="template">The template</param>
        /// <param name="stepName">The step name</param>
        /// <returns>The step's result</returns>
        public Task<StepRunResult> RunStep(TemplateBase template, string stepName)
        {
            return Task.Run(() => new StepRunResult(Engine.RunStep(template, stepName)));
        }
    }
}
