/*
 * Static helpers over a model of actions and modules: they check the model for cyclical
 * dependencies, list the actions leading up to an action, order the modules to run, invalidate
 * actions that depend on a changed parameter, action, table or module, trace a column's lineage,
 * gather errors and warnings, and filter actions by search conditions. Most invalidation methods
 * follow the same three steps: build an ActionNode graph with DependencyAnalysis.BuildModelNodes,
 * get a path from a starting action with FindActionPath, and pass that list to ActionNavigator for
 * chained invalidation. ModelWalker function objects serve as the predicates and mappers for the
 * F# collection modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Locations;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.Engine
{
    [Serializable]
    [AutoOpen]
    public partial class ModelServices
    {
        /// <summary>
        /// The returned array is empty when no cycle is found, and otherwise holds one
        /// ModelVerificationError. When a cycle exists, the first cycle action that passes
        /// TwoInputsTest also gets a CyclicalDependencyError in its RunErrors, and that error is
        /// not included in the returned array.
        /// </summary>
        public static Error[] VerifyModel(Model model)
        {
            FSharpOption<ActionBase[]> cycle = CycleDetection.FindCycleInModel(model);
            // In C#, an F# option of None is a null reference, so null here means no cycle was
            // found.
            if (cycle == null)
            {
                return Array.Empty<Error>();
            }

            ActionBase[] cycleActions = ArrayModule.Filter(ModelWalker.TwoInputsTest.Instance, cycle.Value);
            var verificationError = new ModelVerificationError("Found cyclical dependencies between actions");
            if (cycleActions.Length > 0)
            {
                ActionBase cycA = cycleActions[0];
                var cycErr = new CyclicalDependencyError(cycA.SecondTableName, new ActionLocation(cycA));
                // This assignment replaces the action's existing RunErrors instead of adding to
                // them.
                cycA.RunErrors = FSharpOption<Error[]>.Some(new Error[] { cycErr });
            }
            return new Error[] { verificationError };
        }

        public static bool IsActionPartOfCycle(ActionBase act)
        {
            return CycleDetection.HasCycle(act);
        }

        public static ActionBase[] RunUpToActionList(ActionBase action)
        {
            // The visited set is wrapped in an FSharpRef so that CollectActions can share it
            // across its walk from the given action.
            var visited = new FSharpRef<HashSet<ActionBase>>(new HashSet<ActionBase>());
            FSharpList<ActionBase> lst = ModelWalker.CollectActions(visited, action);
            return lst.ToArray();
        }

        public static FSharpList<Tuple<Module, Table[]>> RunSequenceOfModules(Project project)
        {
            // Modules are keyed by ModuleNameKeyer into an F# Map, and on duplicate keys Map.ofSeq
            // keeps the later module. The walk starts from StartModule with an empty accumulator,
            // and each collected module is paired with its tables by ModuleSequenceRunner.
            FSharpMap<string, Module> dictModules = MapModule.OfSeq(SeqModule.Map(ModelWalker.ModuleNameKeyer.Instance, project.Modules));
            FSharpList<Module> sequence = ModelWalker.CollectModules(project.StartModule, dictModules, FSharpList<Module>.Empty);
            return ListModule.Map(ModelWalker.ModuleSequenceRunner.Instance, sequence);
        }

        public static void InvalidateParameterDependentActions(Model model, string pName)
        {
            // The graph is built once and reused for each matching action, so an action that lies
            // on several paths can be invalidated more than once.
            ActionNode[] mds = DependencyAnalysis.BuildModelNodes(model);
            ActionBase[] acts = ArrayModule.Filter(new ModelWalker.ParameterReferenceTest(pName), model.Actions);
            foreach (ActionBase act in acts)
            {
                FSharpList<ActionBase> lst = DependencyAnalysis.FindActionPath(act, mds);
                ActionNavigator.InvalidateActionsChained(lst);
            }
        }

        public static void InvalidateDependentActions(Module modul, ActionBase action)
        {
            // Wrapping the module in a new Model limits the graph to that single module's actions.
            ActionNode[] dag = DependencyAnalysis.BuildModelNodes(new Model(modul));
            FSharpList<ActionBase> lst = DependencyAnalysis.FindActionPath(action, dag);
            ActionNavigator.InvalidateActionsChained(lst);
        }

        public static void InvalidateDependentActionsIncludingInput(Module modul, ActionBase action)
        {
            // This is the same as the method above, except that the path goes to the
            // IncludingInput invalidation variant.
            ActionNode[] dag = DependencyAnalysis.BuildModelNodes(new Model(modul));
            FSharpList<ActionBase> lst = DependencyAnalysis.FindActionPath(action, dag);
            ActionNavigator.InvalidateActionsChainedIncludingInput(lst);
        }

        public static void InvalidateDependentActions(Module modul, Table tbl)
        {
            ActionNode[] dag = DependencyAnalysis.BuildModelNodes(new Model(modul));
            ActionBase lastAct = tbl.LastAction;
            // The path starts at the table's LastAction, and before invalidation it is filtered
            // with DifferentActionTest built from that same action.
            FSharpList<ActionBase> lstOfActs = ListModule.Filter(new ModelWalker.DifferentActionTest(lastAct), DependencyAnalysis.FindActionPath(lastAct, dag));
            ActionNavigator.InvalidateActionsChained(lstOfActs);
        }

        public static void InvalidateActionOfType<T>(Module modul) where T : ActionBase
        {
            var mdl = new Model(modul);
            ActionNode[] dag = DependencyAnalysis.BuildModelNodes(mdl);
            // Only the actions accepted by TypeTester<T> are used, and each one invalidates its
            // own path through the shared graph.
            ActionBase[] acts = ArrayModule.Filter(ModelWalker.TypeTester<T>.Instance, mdl.Actions);
            foreach (ActionBase act in acts)
            {
                FSharpList<ActionBase> lst = DependencyAnalysis.FindActionPath(act, dag);
                ActionNavigator.InvalidateActionsChained(lst);
            }
        }

        public static void InvalidateDependentActions(Module modul, Module otherModul)
        {
            Lazy<ActionNode[]> dag = LazyExtensions.Create(new ModelWalker.ModelActionsFactory(modul));
            FSharpFunc<ActionBase, bool> callsOtherModule = new ModelWalker.ProgramUnitCallMatcher(modul, otherModul);
            IEnumerable<ActionBase> acts = SeqModule.Filter(callsOtherModule, modul.Actions);
            // Reading Value builds the lazy graph once, before iteration begins. Because
            // SeqModule.Filter is lazy, the call matcher runs during Iterate, and ActionRunner
            // handles each matching action against these nodes.
            ActionNode[] nodes = dag.Value;
            SeqModule.Iterate(new ModelWalker.ActionRunner(nodes), acts);
        }

        public static void InvalidateAllActions(Module modul)
        {
            // No dependency graph is built here; every action in the module is passed straight to
            // chained invalidation.
            ActionNavigator.InvalidateActionsChained(modul.Actions);
        }

        public static List<LineageNode> GetLineagePath(ActionBase start, MetaColumn metaColumn)
        {
            // The path starts as None (null), and BuildLineage sets it only when it finds a
            // lineage. If it stays None, an empty list is returned instead.
            var path = new FSharpRef<FSharpOption<List<LineageNode>>>(null);
            var visited = new HashSet<ActionBase>();
            ModelWalker.BuildLineage(metaColumn, visited, path, start, FSharpList<Tuple<ActionBase, Lineage>>.Empty);
            FSharpOption<List<LineageNode>> found = path.Value;
            if (found != null)
            {
                return found.Value;
            }
            return new List<LineageNode>();
        }

        public static Error[] CollectErrors(Model model)
        {
            // The actions kept by NotOutputValid go to ActionErrorsSelector, where Choose drops
            // any action whose selector result is None, and Collect then flattens the remaining
            // error arrays. The module's RunErrors come first in the result.
            Error[] getAllActionErrors = ArrayModule.Collect(ModelWalker.ErrorsIdentity.Instance,
                                             ArrayModule.Choose(ModelWalker.ActionErrorsSelector.Instance,
                                                 ArrayModule.Filter(ModelWalker.NotOutputValid.Instance, model.Actions)));
            return ArrayModule.Append(model.Module.RunErrors, getAllActionErrors);
        }

        public static Warning[] CollectWarnings(Model model)
        {
            // Warnings from every action are added after the module's own RunWarnings.
            Warning[] actionsWarnings = ArrayModule.Collect(ModelWalker.WarningsReader.Instance, model.Actions);
            return ArrayModule.Append(model.Module.RunWarnings, actionsWarnings);
        }

        public static Warning[] CollectWarningsBySession(Model model, string sessionId)
        {
            // The session filter applies only to action warnings, so the module's RunWarnings are
            // always included unfiltered.
            Warning[] actionsWarnings = ArrayModule.Filter(new ModelWalker.WarningSessionMatcher(sessionId),
                                            ArrayModule.Collect(ModelWalker.WarningsSelector.Instance, model.Actions));
            return ArrayModule.Append(model.Module.RunWarnings, actionsWarnings);
        }

        public static ActionBase[] FindActions(Model model, ActionSearchConditionCollection conditions)
        {
            // Only when at least one condition passes UsesParameterTest is every action's
            // RefParameterNames replaced with a fresh list and refilled, so stale names cannot
            // survive into the search.
            if (SeqModule.Exists(ModelWalker.UsesParameterTest.Instance, conditions))
            {
                ActionBase[] actions = model.Actions;
                if (actions == null)
                {
                    throw new ArgumentNullException("array of actions is null, should never happen in a verified model");
                }
                foreach (ActionBase i in actions)
                {
                    i.RefParameterNames = new List<string>();
                    i.CollectParameterNames();
                }
            }
            // Column name lists are refreshed the same way, but only when some condition passes
            // CreatesUsesColumnTest.
            if (SeqModule.Exists(ModelWalker.CreatesUsesColumnTest.Instance, conditions))
            {
                ActionBase[] actions = model.Actions;
                if (actions == null)
                {
                    throw new ArgumentNullException("array of actions is null, should never happen in a verified model");
                }
                foreach (ActionBase i in actions)
                {
                    i.RefColumnNames = new List<string>();
                    i.CollectColumnNames();
                }
            }
            // Conditions are grouped by ActionTypeSelector, and each group is mapped to its
            // conditions. For example, three conditions where two share a key become two groups,
            // and ConditionGroupsTest then decides for each action whether it matches.
            IEnumerable<IEnumerable<ActionSearchConditionBase>> final = SeqModule.Map(ModelWalker.ConditionsSelector.Instance,
                                                                            SeqModule.GroupBy(ModelWalker.ActionTypeSelector.Instance, conditions));
            return ArrayModule.Filter(new ModelWalker.ConditionGroupsTest(final), model.Actions);
        }
    }
}
