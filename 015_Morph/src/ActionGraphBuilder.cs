/*
 * Turns a graph of action nodes into execution items and sets their depths. ConvertNode makes each
 * shared node into one ExecutionStep, reusing it once built, and its inputs are converted in turn
 * through NodeConverter. It folds a run of unshared single-input nodes into an ActionRef that
 * lists their actions and points at the step for the shared or built node where the run stops. The
 * two public entry points reject cyclic input, convert every node, and then run AssignDepth from
 * depth 1 over each result.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Actions;

internal static class ActionGraphBuilder {
    /// <summary>
    /// Walks upstream from node through single-input links, prepending each node's action. It
    /// returns those actions together with where it stopped: Some of the first shared or built
    /// node, whose own action is not added, or None (null) after a node with no inputs, whose
    /// action is added.
    /// </summary>
    internal static Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>> CollectPendingNodes(Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase> actions, ActionNode node) {
        while (true) {
            if (node.IsShared || node.IsBuilt) {
                return new Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>>(actions, Microsoft.FSharp.Core.FSharpOption<ActionNode>.Some(node));
            }
            node.Visited = true;
            switch (node.Inputs.Length) {
                case 0: return new Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>>(Microsoft.FSharp.Collections.FSharpList<ActionBase>.Cons(node.Action, actions), null);
                case 1: break;
                // A node with two or more inputs cannot sit inside a chain.
                default: return Morph.FSContracts.Helper.systemfail<Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>>>(StringLookup.LookupString(-1667718193));
            }
            // Prepending while walking upstream leaves the list source-first. For example, if
            // start A has input B and B has shared input C, the list grows to [A], then [B; A],
            // then the walk stops with ([B; A], Some C).
            Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase> collected = Microsoft.FSharp.Collections.FSharpList<ActionBase>.Cons(node.Action, actions);
            node = node.Inputs[0];
            actions = collected;
        }
    }
    /// <summary>
    /// Creates the step for a shared node with depth 0. The NodeConverter map converts every input,
    /// recursively, before BuiltStep is stored.
    /// </summary>
    internal static ExecutionStep BuildNode(ActionNode node) {
        node.Visited = true;
        ExecutionStep step = new ExecutionStep(node.Action, Microsoft.FSharp.Collections.ListModule.Map<ActionNode, ActionItem>(NodeConverter.Instance, node.Inputs), 0);
        node.BuiltStep = Microsoft.FSharp.Core.FSharpOption<ExecutionStep>.Some(step);
        return step;
    }
    /// <summary>
    /// Builds an ActionRef from the chain at an unshared, unbuilt node: the chain's actions in
    /// start-first order, plus the step of the node where the chain stopped.
    /// </summary>
    internal static ActionRef ResolveChain(ActionNode node) {
        Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase> actions;
        Microsoft.FSharp.Core.FSharpOption<ActionNode> next;
        Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>> collected = CollectPendingNodes(Microsoft.FSharp.Collections.FSharpList<ActionBase>.Empty, node);
        Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>> chain;
        // TailOrNull is null only for the empty list, which means the start node itself was shared
        // or built.
        if (collected.Item1.TailOrNull == null) {
            chain = Morph.FSContracts.Helper.systemfail<Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>>>(StringLookup.LookupString(-1667718165));
        }
        else {
            next = collected.Item2;
            actions = collected.Item1;
            // Reversing puts the start node first, so ([B; A], Some C) becomes [A; B] pointing at
            // C.
            chain = new Tuple<Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase>, Microsoft.FSharp.Core.FSharpOption<ActionNode>>(Microsoft.FSharp.Collections.ListModule.Reverse<ActionBase>(actions), next);
        }
        ActionNode end;
        actions = chain.Item1;
        next = chain.Item2;
        // The chain ended at a node with no inputs, so there is no step to point at.
        if (next == null) {
            return new ActionRef(actions, null);
        }
        end = next.Value;
        if (end.IsBuilt) {
            return new ActionRef(actions, end.Step);
        }
        // CollectPendingNodes stops only at shared or built nodes, so an unbuilt end here is
        // shared, and ConvertNode builds its step through BuildNode.
        ActionItem item = ConvertNode(end);
        ExecutionStep step = item as ExecutionStep;
        Microsoft.FSharp.Core.FSharpOption<ExecutionStep> target;
        if (step != null) {
            target = Microsoft.FSharp.Core.FSharpOption<ExecutionStep>.Some(step);
        }
        else {
            target = Morph.FSContracts.Helper.systemfail<Microsoft.FSharp.Core.FSharpOption<ExecutionStep>>(StringLookup.LookupString(-1667718372));
        }
        return new ActionRef(actions, target);
    }
    /// <summary>
    /// Picks the item by two flags. Shared and built returns the existing step, and shared but
    /// unbuilt builds one. Unshared and unbuilt resolves a chain, and unshared but built goes to
    /// systemfail.
    /// </summary>
    internal static ActionItem ConvertNode(ActionNode node) {
        bool isShared = node.IsShared;
        bool isBuilt = node.IsBuilt;
        if (isShared) {
            if (isBuilt) {
                return node.Step.Value;
            }
            return BuildNode(node);
        }
        else {
            if (isBuilt) {
                return Morph.FSContracts.Helper.systemfail<ActionItem>(StringLookup.LookupString(-1667718338));
            }
            return ResolveChain(node);
        }
    }
    /// <summary>
    /// Raises each step to the largest depth it is reached at. An ActionRef passes the same depth
    /// to its step, so a folded chain adds no level, while a step passes depth + 1 to each input.
    /// </summary>
    internal static void AssignDepth(int depth, ActionItem item) {
        while (true) {
            if (item is ActionRef) {
                ActionRef reference = (ActionRef)item;
                Microsoft.FSharp.Core.FSharpOption<ExecutionStep> target = reference.Step;
                if (target == null) {
                    return;
                }
                item = target.Value;
            }
            else if (item is ExecutionStep) {
                ExecutionStep step = (ExecutionStep)item;
                // Depth only rises, so a longer path revisits the inputs. A step first reached at
                // 1 passes 2 to its inputs; reached again at 3 it becomes 3 and passes 4, and a
                // later visit at 2 changes nothing.
                if (step.Depth < depth) {
                    step.Depth = depth;
                    Microsoft.FSharp.Core.FSharpFunc<ActionItem, Microsoft.FSharp.Core.Unit> assign = new DepthAssigner(depth + 1);
                    Microsoft.FSharp.Collections.FSharpList<ActionItem> rest = step.Inputs;
                    Microsoft.FSharp.Collections.FSharpList<ActionItem> tail = rest.TailOrNull;
                    // Only the empty F# list has a null tail, so this visits every input once.
                    while (tail != null) {
                        ActionItem input = rest.HeadOrDefault;
                        assign.Invoke(input);
                        rest = tail;
                        tail = rest.TailOrNull;
                    }
                }
                return;
            }
            else {
                Morph.FSContracts.Helper.systemfail<Microsoft.FSharp.Core.Unit>(StringLookup.LookupString(-1667718327));
                return;
            }
        }
    }
    /// <summary>
    /// F# function object that applies AssignDepth at the depth it carries; Invoke returns null,
    /// the runtime value of unit.
    /// </summary>
    [Serializable()]
    internal sealed class DepthAssigner : FSharpFunc<ActionItem, Unit> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Depth;
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal DepthAssigner(int depth) {
            Depth = depth;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(ActionItem item) {
            AssignDepth(Depth, item);
            return null;
        }
    }
    /// <summary>
    /// Shared function object wrapping ConvertNode, used by BuildNode to map a node's inputs.
    /// </summary>
    [Serializable()]
    internal sealed class NodeConverter : FSharpFunc<ActionNode, ActionItem> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal NodeConverter() {
        }
        internal static readonly NodeConverter Instance = new NodeConverter();
        public override ActionItem Invoke(ActionNode node) {
            return ConvertNode(node);
        }
    }
    /// <summary>
    /// Yields the actions an item stands for: a one-element list for a step, the whole list for an
    /// ActionRef.
    /// </summary>
    [Serializable()]
    internal sealed class ActionCollector : FSharpFunc<ActionItem, FSharpList<ActionBase>> {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ActionCollector() {
        }
        internal static readonly ActionCollector Instance = new ActionCollector();
        public override Microsoft.FSharp.Collections.FSharpList<Morph.CSContracts.Actions.ActionBase> Invoke(ActionItem item) {
            if (item is ExecutionStep) {
                ExecutionStep step = (ExecutionStep)item;
                return Microsoft.FSharp.Collections.FSharpList<ActionBase>.Cons(step.Action, Microsoft.FSharp.Collections.FSharpList<ActionBase>.Empty);
            }
            else if (item is ActionRef) {
                return ((ActionRef)item).Actions;
            }
            else {
                return Morph.FSContracts.Helper.systemfail<FSharpList<ActionBase>>(StringLookup.LookupString(-1667718227));
            }
        }
    }
    /// <summary>
    /// Rejects a cyclic model before conversion recurses through inputs. Depths are set only after
    /// every node is converted, and because AssignDepth only raises depths, the item order does not
    /// change the result.
    /// </summary>
    internal static ActionItem[] ConvertModelNodes(Morph.Engine.Model model) {
        if (CycleDetection.FindCycleInModel(model) != null) {
            throw new Exception(StringLookup.LookupString(-1667736445));
        }
        ActionNode[] nodes = DependencyAnalysis.BuildModelNodes(model);
        if (nodes == null) {
            throw new System.ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        ActionItem[] items = new ActionItem[nodes.Length];
        int i = 0;
        for (; i < items.Length; i = i + 1) {
            items[i] = ConvertNode(nodes[i]);
        }
        i = 0;
        for (; i < items.Length; i = i + 1) {
            AssignDepth(1, items[i]);
        }
        return items;
    }
    /// <summary>
    /// Same two passes as ConvertModelNodes, starting from one action and checked with
    /// CycleDetection.HasCycle.
    /// </summary>
    internal static ActionItem[] ConvertActionNodes(Morph.CSContracts.Actions.ActionBase action) {
        if (CycleDetection.HasCycle(action)) {
            throw new Exception(StringLookup.LookupString(-1667736445));
        }
        ActionNode[] nodes = DependencyAnalysis.BuildActionNodes(action);
        if (nodes == null) {
            throw new System.ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        ActionItem[] items = new ActionItem[nodes.Length];
        int i = 0;
        for (; i < items.Length; i = i + 1) {
            items[i] = ConvertNode(nodes[i]);
        }
        i = 0;
        for (; i < items.Length; i = i + 1) {
            AssignDepth(1, items[i]);
        }
        return items;
    }
}
