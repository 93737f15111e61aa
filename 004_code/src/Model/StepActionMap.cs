using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Model
{
    /// <summary>
    /// Maps steps to the actions defined for them.
    /// </summary>
    public class StepActionMap : List<Tuple<NTree<Step>, NTree<Action>>>, IStorableContainer
    {
        /// <summary>
        /// Set of all defined steps.
        /// </summary>
        public readonly NTree<Step> Steps;
        /// <summary>
        /// Set of all defined actions.
        /// </summary>
        public readonly NTree<Action> Actions;

        #region -- IStorable --

        /// <summary>
        /// Deserializes this container from a stream.
        /// </summary>
        /// <param name="reader">The stream to read object information from</param>
        public void RestoreContainer(StringReader reader)
        {
            string line;
            NTree<Step> step = null;
            while (!Parser.IsEnd(line = reader.ReadLine()))
            {
                if (Parser.IsCommented(line))
                    continue;
                // Each entry is a step header line followed by a line of comma-separated action
                // names, in the form StoreContainer writes.
                if (Parser.IsNewEntry(line))
                {
                    //First define a new step
                    string stepName = line.Substring(1);
                    // This strips the one-character entry marker and looks the step up by name in
                    // Steps. StoreContainer writes "@" followed by the step's NameKey.
                    step = Steps[stepName];
                }
                else
                {
                    //Then add actions to the step
                    foreach (string actionName in StepActionMapGrammar.Parse(line))
                        Add(Tuple.Create(step, Actions[actionName]));
                }
            }
        }
        /// <summary>
        /// Serializes this container to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public void StoreContainer(StringBuilder storage)
        {
            // Grouping writes each step once, with all its actions on one line, even when its
            // pairs were added at different places. Steps appear in the order of their first pair,
            // and a duplicated pair repeats the action name.
            foreach (var entry in this.GroupBy(tuple => tuple.Item1, tuple => tuple.Item2)
                                      .Select(g => new { Step = g.Key, Actions = g.ToList() })
                                      .ToList())
            {
                storage.Append("@");
                storage.AppendLine(entry.Step.NameKey);
                storage.AppendLine(String.Join(",", entry.Actions.Select(action => action.NameKey)));
            }
            // RestoreContainer reads until this end marker, so the marker bounds this container's
            // section of the stored text.
            Parser.StoreEnd(storage);
        }

        #endregion

        /// <summary>
        /// Resets this container to its initial state.
        /// </summary>
        public void Default() { }

        /// <summary>
        /// Returns the actions defined for the provided steps.
        /// </summary>
        /// <param name="steps">The steps to provide actions for</param>
        /// <returns>List of actions defined to <paramref name="steps"/></returns>
        public List<NTree<Action>> GetActions(List<NTree<Step>> steps)
        {
            // Results follow the order of the given steps, and for each step, the map's order. A
            // step listed twice in the input yields its actions twice.
            return steps.Join(this, step => step, tuple => tuple.Item1, (step, tuple) => tuple.Item2)
                        .ToList();
        }

        /// <summary>
        /// Returns the actions defined for the provided step.
        /// </summary>
        /// <param name="step">The step to provide actions for</param>
        /// <returns>List of actions defined to <paramref name="step"/></returns>
        public List<NTree<Action>> GetActions(NTree<Step> step)
        {
            // This returns an empty list when the step has no pairs. An action paired twice with
            // the same step is returned twice.
            return this.Where(tuple => tuple.Item1.Equals(step))
                       .Select(tuple => tuple.Item2)
                       .ToList();
        }

        /// <summary>
        /// Returns the steps that an action is defined to.
        /// </summary>
        /// <param name="action">The action to provide steps for</param>
        /// <returns>List of steps <paramref name="action"/> is defined to</returns>
        public List<NTree<Step>> GetSteps(NTree<Action> action)
        {
            // This is a reverse lookup over every pair. A step paired twice with the same action
            // is returned twice.
            return this.Where(tuple => tuple.Item2.Equals(action))
                       .Select(tuple => tuple.Item1)
                       .ToList();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="steps">Steps to use in this map</param>
        /// <param name="actions">Actions to use in this map</param>
        public StepActionMap(NTree<Step> steps, NTree<Action> actions)
        {
            // The map shares the owner's tree instances, so names read in RestoreContainer resolve
            // against the steps and actions already loaded there.
            Steps = steps;
            Actions = actions;
        }
    }
}
