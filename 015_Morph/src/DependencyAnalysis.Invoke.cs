// The Invoke bodies of the two node-walk closures declared in DependencyAnalysis.cs.
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

internal static partial class DependencyAnalysis
{
    /// <summary>
    /// Collects the selected value of a node and of every node reached through its Parents, each
    /// action once: the node comes first, then what each parent collects, in list order. A node
    /// whose action was already seen adds nothing, which also ends the walk on shared nodes.
    /// </summary>
    internal sealed partial class ItemCollectorClosure<T0, T1>
    {
        public override FSharpList<T0> Invoke(ActionNode node)
        {
            if (!VisitedItems.contents.Add(node.Action))
            {
                return FSharpList<T0>.Empty;
            }
            T0 item = Selector.Invoke(node);
            FSharpList<T0> reached = ListModule.Collect<ActionNode, T0>(this, node.Parents);
            return FSharpList<T0>.Cons(item, reached);
        }
    }

    /// <summary>
    /// The actions of the given nodes and of every node reachable from them, each once, with one
    /// visited set shared by all the nodes.
    /// </summary>
    internal sealed partial class NodeSelectorFunc
    {
        public override FSharpList<ActionBase> Invoke(ActionNode[] nodes)
        {
            FSharpRef<HashSet<ActionBase>> visited = new FSharpRef<HashSet<ActionBase>>(new HashSet<ActionBase>());
            FSharpFunc<ActionNode, FSharpList<ActionBase>> collector = CreateItemCollector<ActionBase, ActionNode[]>(NodeSelector, visited, nodes);
            return ListModule.Collect<ActionNode, ActionBase>(collector, ListModule.OfArray<ActionNode>(nodes));
        }
    }
}
