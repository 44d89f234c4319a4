/*
 * Builds a graph of Node objects by walking each model action back through its inputs, and
 * flattens graphs of Pipe and Hub elements into arrays. ConstructGraph shares one dictionary from
 * action to node across a walk, so an action reached a second time gains an extra connection
 * instead of a second node; a node with more than one connection is marked as a hub. AllAncestors
 * searches the built nodes for one action and hands that node to the shared toActionList function.
 * AreSetsEqual compares the actions of a node flow with a model's actions by hash code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.Engine
{
    internal static partial class GraphServices
    {
        /// <summary>
        /// Wraps the function, the visited-action set and the list into a ListCollector; the set
        /// sits in an FSharpRef, so every collector built with the same ref sees the same visited
        /// actions.
        /// </summary>
        internal static FSharpFunc<Node, FSharpList<T>> ToList<T, TList>(FSharpFunc<Node, T> func, FSharpRef<HashSet<ActionBase>> visitedNodes, TList lst)
        {
            return new ListCollector<T, TList>(func, visitedNodes, lst);
        }

        /// <summary>
        /// One static instance, built with a function that reads each node's Action, and shared by
        /// AreSetsEqual and AllAncestors.
        /// </summary>
        static readonly FSharpFunc<Node[], FSharpList<ActionBase>> toActionList =
            new ActionListBuilder(FuncConvert.FromFunc<Node, ActionBase>((Node x) => x.Action));

        /// <summary>
        /// Depth-first walk that adds each reachable element to the shared set exactly once: a Pipe
        /// continues to its optional destination, and a Hub continues to each of its connections.
        /// </summary>
        internal static void ExpandGraph(FSharpRef<HashSet<GraphElement>> visitedNodes, GraphElement x)
        {
            // An element already in the set is skipped, which ends cycles and stops repeat visits
            // through shared hubs.
            if (visitedNodes.contents.Contains(x))
                return;
            if (x is Pipe y)
            {
                // The element is added before recursing, so a path that loops back to it returns
                // at the check above.
                visitedNodes.contents.Add(x);
                var destination = y.destination;
                if (destination == null)
                    return;
                ExpandGraph(visitedNodes, destination.Value);
                return;
            }
            else if (x is Hub z)
            {
                visitedNodes.contents.Add(x);
                var lst = z._connections;
                // The empty terminator of an F# list has a null tail, so the loop stops after the
                // last real element.
                while (lst.TailOrNull != null)
                {
                    var p = lst.HeadOrDefault;
                    ExpandGraph(visitedNodes, p);
                    lst = lst.TailOrNull;
                }
                return;
            }

            // Any element that is neither a Pipe nor a Hub is reported through systemfail.
            Morph.FSContracts.Helper.systemfail<Unit>("Unknown node element");

        }

        internal static GraphElement[] ExpandGraph(GraphElement[] graph)
        {
            var visitedNodes = new FSharpRef<HashSet<GraphElement>>(new HashSet<GraphElement>());
            // Throws on a null array, but an empty array gives an empty result.
            if (graph == null) throw new ArgumentNullException();
            for (int i = 0; i < graph.Length; i++)
            {
                ExpandGraph(visitedNodes, graph[i]);
            }
            // Each reachable element appears once, in the order the set enumerates them.
            var res = new GraphElement[visitedNodes.contents.Count];
            visitedNodes.contents.CopyTo(res);
            return res;
        }

        internal static Hub[] FilterHubs(GraphElement[] graph)
        {
            // Expands the whole graph first, so the result includes hubs that are reachable only
            // through other elements.
            return Array.FindAll<GraphElement>(ExpandGraph(graph), x =>
            {
                if (x is Hub y)
                    return true;
                else
                    return false;
            })
            .Select(x => (Hub)x).ToArray();
        }

        /// <summary>
        /// Compares by GetHashCode, and duplicates collapse in the sets. Example: node hashes {1,2}
        /// and model hashes {2,3} give differences {1} and {3}, so the method returns false.
        /// </summary>
        internal static bool AreSetsEqual(Node[] nodes, Model model)
        {

            //NodeFlow0: the flow from the Nodes
            var nodesFlow = toActionList.Invoke(nodes);

            //set of Actions in nodes
            var nodeActionSet = new Microsoft.FSharp.Collections.FSharpSet<int>(nodesFlow.Select(x => x.GetHashCode()));

            //Model flow
            var modelFlow0 = model._actions;
            //set of Actions in model
            var modelActionSet = new FSharpSet<int>(modelFlow0.Select(x => x.GetHashCode()));

            var result0 = SetModule.Difference(nodeActionSet, modelActionSet);
            var result1 = SetModule.Difference(modelActionSet, nodeActionSet);
            // The + operator on FSharpSet is union, so result is the symmetric difference.
            var result = result0 + result1;
            return SetModule.IsEmpty(result);
        }

        /// <summary>
        /// Walks backwards from action, where destination is the node it feeds. Returns the nodes
        /// where the walk stopped. If the action already has a node, the walk only links it to
        /// destination and returns an empty array, because that branch was walked before.
        /// </summary>
        internal static Node[] ConstructGraph(Dictionary<ActionBase, Node> visitedNodes, FSharpOption<Node> destination, ActionBase action)
        {
            if (visitedNodes.ContainsKey(action))
            {
                if (destination != null)
                {
                    var node = destination.Value;
                    var tmpNode = visitedNodes[action];
                    tmpNode.Connections = FSharpList<Node>.Cons(node, tmpNode.Connections);
                    // A second downstream link means this action feeds several nodes, so it
                    // becomes a hub.
                    if (tmpNode.Connections.Length > 1)
                        tmpNode.IsHub = true;
                }
                return new Node[0];
            }
            Node tmp;
            if (destination == null)
                tmp = new Node(action, FSharpList<Node>.Empty, false, false, null);
            else
            {
                var node = destination.Value;
                tmp = new Node(action, FSharpList<Node>.Cons(node, FSharpList<Node>.Empty), false, false, null);
            }
            // Registered before recursing, so a walk that reaches this action again takes the
            // already-visited branch.
            visitedNodes.Add(action, tmp);
            var cur0 = FSharpOption<Node>.Some(tmp);

            // These three action types follow only their first input's action and stop when there
            // is none.
            if (action is DeriveTableAction || action is ChartAction || action is CrossTableAction)
            {
                if ((action.FirstInput == null || action.FirstInput.Action == null))
                    return new[] { tmp };
                else
                {
                    return ConstructGraph(visitedNodes, cur0, action.FirstInput.Action);
                }
            }
            else if (action.InputCount == 0 || action.InputCount == 1)
            {
                if (action.IsFirstInTable)
                    return new[] { tmp };
                else
                {
                    // The walk continues from whichever action Utils.AllFirstInputsAreDisabled
                    // returns for this action.
                    var exec = Utils.AllFirstInputsAreDisabled(action);
                    return ConstructGraph(visitedNodes, cur0, exec);
                }
            }
            else if (action.InputCount == 2 && action.IsFirstInTable)
            {
                // A two-input action that is first in its table follows only its second input, and
                // stops if that input is missing or the action is disabled.
                if (action.SecondInput == null || action.SecondInput.Action == null || action.IsDisabled)
                    return new[] { tmp };
                else
                    return ConstructGraph(visitedNodes, cur0, action.SecondInput.Action);
            }
            else if (action.InputCount == 2 && action.IsDisabled)
                return ConstructGraph(visitedNodes, cur0, Utils.AllFirstInputsAreDisabled(action));
            else if (action.InputCount == 2)
            {
                // An enabled two-input action merges two branches. Both recursive walks share
                // visitedNodes, so an action common to both branches gets one node, and the second
                // walk only adds a connection to it.
                tmp.IsHub = true;
                var first = ConstructGraph(visitedNodes, cur0, Utils.AllFirstInputsAreDisabled(action));
                if ((action.SecondInput == null ||
                    action.SecondInput.Action == null))
                {
                    return first;
                }
                else
                {
                    return ArrayModule.Append(first, ConstructGraph(visitedNodes, cur0, action.SecondInput.Action));
                }
            }
            else
                return Morph.FSContracts.Helper.systemfail<Node[]>("Unsupported input count");
        }

        internal static Node[] ConstructGraph(Model model)
        {
            var visitedNodes = new Dictionary<ActionBase, Node>();
            // One dictionary is shared across all model objects, so chains that overlap are joined
            // into one graph.
            var foo = new Func<ActionBase, Node[]>(action => ConstructGraph(visitedNodes, (FSharpOption<Node>)null, action));
            // Starts from the last action of each model object, which reads index Count - 1 and so
            // needs at least one action per object.
            var fizz = model._modelObjects.ToArray()
                .Select(x => x.Actions[x.Actions.Count - 1]).ToArray();
            return fizz.SelectMany(foo)
                .ToArray();
        }

        internal static Node[] ConstructGraph(ActionBase action)
        {
            // Uses a fresh dictionary and no destination, so the given action becomes a node with
            // no connections.
            return ConstructGraph(new Dictionary<ActionBase, Node>(), null, action);
        }

        /// <summary>
        /// Searches depth-first along Connections from each given node for the first node whose
        /// action equals action. It passes only that node to toActionList, and returns an empty
        /// list if no node matches.
        /// </summary>
        internal static FSharpList<ActionBase> AllAncestors(ActionBase action, Node[] nodes)
        {
            var hash = new HashSet<ActionBase>();
            // Declared as null first so the lambda can call itself through TryPick.
            FSharpFunc<Node, FSharpOption<Node>> func = null;
            func = FuncConvert.FromFunc<Node, FSharpOption<Node>>((Node x) =>
            {
                // Null is F# None, so TryPick moves on; the hash set makes each action's
                // connections searched once.
                if (hash.Contains(x.Action))
                    return null;
                else if (Equals(x.Action, action))
                    return Microsoft.FSharp.Core.FSharpOption<Node>.Some(x);
                else
                {
                    hash.Add(x.Action);
                    return ListModule.TryPick(func, x.Connections);
                }
            });
            var res = SeqModule.TryPick(func, nodes);
            if (res != null)
            {
                var tmp = res;
                var res0 = tmp.Value;
                return toActionList.Invoke(new Node[] { res0 });
            }
            return FSharpList<ActionBase>.Empty;
        }

        /// <summary>
        /// Uses the list from AllAncestors and leaves the check itself to
        /// Utils.CheckAncestorsAvailability.
        /// </summary>
        internal static void CheckAvailability(Node[] nodes, ActionBase act)
        {
            var allAncestors = AllAncestors(act, nodes);
            Utils.CheckAncestorsAvailability(allAncestors);
        }

        [Serializable]
        internal sealed partial class ActionListBuilder : FSharpFunc<Node[], FSharpList<ActionBase>>
        {
            public FSharpFunc<Node, ActionBase> func;

            internal ActionListBuilder(FSharpFunc<Node, ActionBase> func)
            {
                this.func = func;
            }
        }

        [Serializable]
        internal sealed partial class ListCollector<T, TList> : FSharpFunc<Node, FSharpList<T>>
        {
            public FSharpFunc<Node, T> func;
            /// <summary>
            /// Held by reference, so collectors sharing one ref share one set of visited actions.
            /// </summary>
            public FSharpRef<HashSet<ActionBase>> visitedNodes;
            public TList lst;

            internal ListCollector(FSharpFunc<Node, T> func, FSharpRef<HashSet<ActionBase>> visitedNodes, TList lst)
            {
                this.func = func;
                this.visitedNodes = visitedNodes;
                this.lst = lst;
            }
        }
    }
}
