/*
 * Builds a graph of ActionNodes by walking each action backwards through its inputs, toward the
 * first action of its table and across tables through derive and second inputs. One dictionary
 * keyed by action is shared across a walk, so each action gets exactly one node. An action reached
 * again gains an extra parent and may be flagged as a branch. Each node's parents point back
 * toward the action the walk started from, which lets PathFinder climb from the walk's end nodes
 * to a given action. Separate helpers gather every reachable ActionItem through refs and step
 * dependencies, and compare the graph's actions with the model's actions by hash code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class DependencyAnalysis
{
    internal sealed partial class ItemCollectorClosure<T0, T1> : FSharpFunc<ActionNode, FSharpList<T0>>
    {
        /// <summary>
        /// Captures a selector, a visited set shared by reference and an extra state value for
        /// CreateItemCollector.
        /// </summary>
        public FSharpFunc<ActionNode, T0> Selector;

        public FSharpRef<HashSet<ActionBase>> VisitedItems;

        public T1 State;

        internal ItemCollectorClosure(FSharpFunc<ActionNode, T0> v, FSharpRef<HashSet<ActionBase>> ad, T1 @as)
        {
            Selector = v;
            VisitedItems = ad;
            State = @as;
        }
    }

    internal sealed partial class NodeSelectorFunc : FSharpFunc<ActionNode[], FSharpList<ActionBase>>
    {
        public FSharpFunc<ActionNode, ActionBase> NodeSelector;

        internal NodeSelectorFunc(FSharpFunc<ActionNode, ActionBase> v)
        {
            NodeSelector = v;
        }
    }

    /// <summary>
    /// Reads the action out of a node; one shared instance is kept because it holds no state.
    /// </summary>
    internal sealed class NodeActionSelector : FSharpFunc<ActionNode, ActionBase>
    {
        internal static readonly NodeActionSelector NodeActionInstance = new NodeActionSelector();

        internal NodeActionSelector()
        {
        }

        public override ActionBase Invoke(ActionNode v)
        {
            return v.Action;
        }
    }

    internal sealed class ActionHashKeySelector : FSharpFunc<ActionBase, int>
    {
        internal static readonly ActionHashKeySelector ActionHashInstance = new ActionHashKeySelector();

        internal ActionHashKeySelector()
        {
        }

        public override int Invoke(ActionBase v)
        {
            return v.GetHashCode();
        }
    }

    /// <summary>
    /// Returns Some only for ExecutionStep items and null (None) for the rest, so
    /// ArrayModule.Choose keeps only the steps.
    /// </summary>
    internal sealed class TableActionSelector : FSharpFunc<ActionItem, FSharpOption<ExecutionStep>>
    {
        internal static readonly TableActionSelector TableActionInstance = new TableActionSelector();

        internal TableActionSelector()
        {
        }

        public override FSharpOption<ExecutionStep> Invoke(ActionItem v)
        {
            if (v is ExecutionStep step)
            {
                return FSharpOption<ExecutionStep>.Some(step);
            }

            return null;
        }
    }

    /// <summary>
    /// Wraps BuildNodeChain as a function over actions, with the dictionary and parent fixed, so
    /// that ArrayModule.Collect can run it once per start action.
    /// </summary>
    internal sealed class ChainResolver : FSharpFunc<ActionBase, ActionNode[]>
    {
        public Dictionary<ActionBase, ActionNode> NodeLookup;

        public FSharpOption<ActionNode> ParentNode;

        internal ChainResolver(Dictionary<ActionBase, ActionNode> v, FSharpOption<ActionNode> ad)
        {
            NodeLookup = v;
            ParentNode = ad;
        }

        public override ActionNode[] Invoke(ActionBase v)
        {
            return BuildNodeChain(NodeLookup, ParentNode, v);
        }
    }

    /// <summary>
    /// Depth-first search up the Parents links for the node that holds TargetAction. A node is
    /// compared with the target before it is marked visited, and ancestors that were already
    /// visited are skipped. This ends the search on shared ancestors instead of exploring them
    /// again.
    /// </summary>
    internal sealed class PathFinder : FSharpFunc<ActionNode, FSharpOption<ActionNode>>
    {
        public ActionBase TargetAction;

        public FSharpRef<HashSet<ActionBase>> VisitedActions;

        internal PathFinder(ActionBase v, FSharpRef<HashSet<ActionBase>> ad)
        {
            TargetAction = v;
            VisitedActions = ad;
        }

        public override FSharpOption<ActionNode> Invoke(ActionNode v)
        {
            if (VisitedActions.contents.Contains(v.Action))
            {
                return null;
            }

            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(v.Action, TargetAction))
            {
                return FSharpOption<ActionNode>.Some(v);
            }

            VisitedActions.contents.Add(v.Action);
            // The first parent whose subtree holds the target wins; TryPick stops there.
            return ListModule.TryPick<ActionNode, ActionNode>(this, v.Parents);
        }
    }

    internal sealed class ActionHashCodeSelector : FSharpFunc<ActionBase, int>
    {
        internal static readonly ActionHashCodeSelector ActionHashCodeInstance = new ActionHashCodeSelector();

        internal ActionHashCodeSelector()
        {
        }

        public override int Invoke(ActionBase v)
        {
            return v.GetHashCode();
        }
    }

    internal static FSharpFunc<ActionNode[], FSharpList<ActionBase>> ActionsFromNodes => NodeActionFunctions.ActionListFactory;

    internal static FSharpFunc<ActionNode, FSharpList<T0>> CreateItemCollector<T0, T1>(FSharpFunc<ActionNode, T0> v, FSharpRef<HashSet<ActionBase>> ad, T1 @as)
    {
        return new ItemCollectorClosure<T0, T1>(v, ad, @as);
    }

    /// <summary>
    /// A ref is followed in the loop and a step's dependencies by recursion. The membership check
    /// comes first, so shared or cyclic items are visited once. A ref with no target is still
    /// recorded. Any item that is neither a ref nor a step goes to systemfail.
    /// </summary>
    internal static void CollectGraphItems(FSharpRef<HashSet<ActionItem>> v, ActionItem ad)
    {
        while (true)
        {
            if (v.contents.Contains(ad))
            {
                return;
            }

            if (ad is ActionRef actionRef)
            {
                v.contents.Add(ad);
                FSharpOption<ExecutionStep> target = actionRef.Target;
                if (target == null)
                {
                    return;
                }

                ad = target.Value;
                continue;
            }

            if (ad is ExecutionStep step)
            {
                v.contents.Add(ad);
                foreach (var dependency in step.Dependencies)
                {
                    CollectGraphItems(v, dependency);
                }

                return;
            }

            Helper.systemfail<Unit>(StringLookup.LookupString(-1667720188));
            return;
        }
    }

    internal static ActionItem[] CollectUniqueItems(ActionItem[] v)
    {
        // The set is created before the null check, so a null array throws without walking
        // anything.
        var ad = new FSharpRef<HashSet<ActionItem>>(new HashSet<ActionItem>());
        if (v == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }

        for (int i = 0; i < v.Length; i++)
        {
            CollectGraphItems(ad, v[i]);
        }

        // The order comes from HashSet enumeration, not from the input order.
        var array = new ActionItem[ad.contents.Count];
        ad.contents.CopyTo(array);
        return array;
    }

    internal static ExecutionStep[] SelectTableNodes(ActionItem[] v)
    {
        return ArrayModule.Choose(TableActionSelector.TableActionInstance, CollectUniqueItems(v));
    }

    [CompilationArgumentCounts(new[] { 1, 1 })]
    internal static bool ActionSetsMatch(ActionNode[] v, Model ad)
    {
        // Compares the two sets by hash code through their symmetric difference. For example,
        // nodes with hashes {1,2} and model actions {2,3} leave {1} and {3}, whose union is not
        // empty, so the result is false. Duplicates collapse, and order is ignored.
        var first = new FSharpSet<int>(SeqModule.Map(ActionHashCodeSelector.ActionHashCodeInstance, ActionsFromNodes.Invoke(v)));
        var first2 = new FSharpSet<int>(SeqModule.Map(ActionHashKeySelector.ActionHashInstance, ad.AllActions));
        var val = first - first2;
        var val2 = first2 - first;
        return SetModule.IsEmpty(val + val2);
    }

    /// <summary>
    /// Creates the node for an action and keeps walking to its predecessor, passing the new node as
    /// that predecessor's parent. It returns the nodes where walking stopped, meaning actions that
    /// are first in their table with no further input to follow. Example: a table of A (first) then
    /// B, both with one input, starting at B, makes node B, moves to A with parent B, and returns
    /// [A]. An enabled two-input action that is not first in its table splits the walk in two.
    /// </summary>
    [CompilationArgumentCounts(new[] { 1, 1, 1 })]
    internal static ActionNode[] BuildNodeChain(Dictionary<ActionBase, ActionNode> v, FSharpOption<ActionNode> ad, ActionBase @as)
    {
        ActionNode node;
        FSharpOption<ActionNode> nodeOption;
        while (true)
        {
            // Already seen: this only adds the new parent and returns nothing, because the earlier
            // walk already reported this node's chain ends.
            if (v.ContainsKey(@as))
            {
                if (ad != null)
                {
                    var value = ad.Value;
                    var val = v[@as];
                    val.ParentNodes = FSharpList<ActionNode>.Cons(value, val.Parents);
                    // A node with more than one parent is reached from several downstream actions,
                    // so it is flagged as a branch.
                    if (val.Parents.Length > 1)
                    {
                        val.IsBranch = true;
                    }
                }

                return System.Array.Empty<ActionNode>();
            }

            node = ((ad != null) ? new ActionNode(@as, FSharpList<ActionNode>.Cons(ad.Value, FSharpList<ActionNode>.Empty), false, false, null) : new ActionNode(@as, FSharpList<ActionNode>.Empty, false, false, null));
            v.Add(@as, node);
            nodeOption = FSharpOption<ActionNode>.Some(node);
            // A derived table continues from its first input's action, or ends here when there is
            // none.
            if (@as is DeriveTableAction)
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(@as.FirstInput, null) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(@as.FirstInput.Action, null))
                {
                    return new[] { node };
                }

                @as = @as.FirstInput.Action;
                ad = nodeOption;
                continue;
            }

            bool isFirstInTable = @as.IsFirstInTable;
            // Fewer than two inputs means a linear step back to the previous action in the table;
            // more than two goes to systemfail.
            switch (@as.InputCount)
            {
                case 0:
                case 1:
                    if (isFirstInTable)
                    {
                        return new[] { node };
                    }

                    @as = ActionNavigator.PreviousAction(@as);
                    ad = nodeOption;
                    continue;
                case 2:
                    break;
                default:
                    return Helper.systemfail<ActionNode[]>(StringLookup.LookupString(-1667720125));
            }

            // Being first in the table, the action has no previous action, so only the second
            // input, if present and the action is enabled, continues the walk.
            if (isFirstInTable)
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(@as.SecondInput, null) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(@as.SecondInput.Action, null) || @as.IsDisabled)
                {
                    return new[] { node };
                }

                @as = @as.SecondInput.Action;
                ad = nodeOption;
                continue;
            }

            // A disabled two-input action is treated like a single-input one and only steps back.
            if (!@as.IsDisabled)
            {
                break;
            }

            @as = ActionNavigator.PreviousAction(@as);
            ad = nodeOption;
        }

        // Reached only for an enabled two-input action that is not first in its table; both the
        // previous action and the second input are walked, and their end nodes are concatenated.
        node.IsBranch = true;
        var result = BuildNodeChain(v, nodeOption, ActionNavigator.PreviousAction(@as));
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(@as.SecondInput, null) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(@as.SecondInput.Action, null))
        {
            return result;
        }

        return ArrayModule.Append(result, BuildNodeChain(v, nodeOption, @as.SecondInput.Action));
    }

    /// <summary>
    /// Starts one walk from the last action of each table, sharing one dictionary. Actions reached
    /// from several tables are therefore merged into one node with several parents. A table with no
    /// actions gives index -1 and throws.
    /// </summary>
    internal static ActionNode[] BuildModelNodes(Model v)
    {
        var dictionary = new Dictionary<ActionBase, ActionNode>();
        ChainResolver resolver = new ChainResolver(dictionary, null);
        Table[] array = v.Tables;
        if (array == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }

        var array2 = new ActionBase[array.Length];
        var func = (FSharpFunc<ActionBase, ActionNode[]>)resolver;
        for (int i = 0; i < array2.Length; i++)
        {
            Table table = array[i];
            var collection = (Collection<ActionBase>)table.Actions;
            array2[i] = collection[collection.Count - 1];
        }

        return ArrayModule.Collect(func, array2);
    }

    /// <summary>
    /// Uses a fresh dictionary and no parent, so only this action's upstream chain is built.
    /// </summary>
    internal static ActionNode[] BuildActionNodes(ActionBase v)
    {
        return BuildNodeChain(new Dictionary<ActionBase, ActionNode>(), null, v);
    }

    [CompilationArgumentCounts(new[] { 1, 1 })]
    internal static FSharpList<ActionBase> FindActionPath(ActionBase v, ActionNode[] ad)
    {
        FSharpRef<HashSet<ActionBase>> @as =
            new FSharpRef<HashSet<ActionBase>>(new HashSet<ActionBase>());
        FSharpFunc<ActionNode, FSharpOption<ActionNode>> by = new PathFinder(v, @as);
        FSharpOption<ActionNode> fSharpOption = SeqModule.TryPick(by, ad);
        if (fSharpOption != null)
        {
            var value = fSharpOption.Value;
            return ActionsFromNodes.Invoke(new ActionNode[1] { value });
        }

        return FSharpList<ActionBase>.Empty;
    }

    [CompilationArgumentCounts(new[] { 1, 1 })]
    internal static void MarkPathActions(ActionNode[] v, ActionBase ad)
    {
        FSharpList<ActionBase> @as = FindActionPath(ad, v);
        ActionNavigator.MarkActions(@as);
    }

    [CompilationArgumentCounts(new[] { 1, 1 })]
    internal static void RecordPathActions(ActionNode[] v, ActionBase ad)
    {
        FSharpList<ActionBase> @as = FindActionPath(ad, v);
        ActionNavigator.RecordActions(@as);
    }
}
