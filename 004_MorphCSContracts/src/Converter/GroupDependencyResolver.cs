/*
 * Detects cycles between table groups, meaning a dependency path that leaves a group and later
 * comes back into it. Each table becomes a GroupNode whose dependencies are the other tables its
 * actions read as input. Nodes are stored by table name in one dictionary, so a table reached as
 * another table's dependency is shared and loses its root flag. The public methods build this
 * graph, then walk it from the roots carrying immutable F# sets or lists of the groups already
 * left, so each branch keeps its own history.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Converter
{
    public static partial class GroupDependencyResolver
    {
        /// <summary>
        /// Memoised by table name: asking again for a built node marks it non-root, so only tables
        /// that no other table depends on remain roots.
        /// </summary>
        private static GroupNode CreateNode(Table t, Dictionary<string, GroupNode> tableToNode, Boolean isRoot)
        {
            if (tableToNode.TryGetValue(t.Name, out var node))
            {
                node.SetRoot(false);
                return node;
            }
            // Dependencies are the tables in the input of every action, excluding the table itself
            // and deduplicated by name, each built recursively before this node is stored.
            var dependencies = t.Actions.SelectMany(a => a.Input.Where(m => m.Table != t).Select(m => m.Table)).DistinctBy(f => f.Name).Select(d => CreateNode(d, tableToNode, false)).ToArray();
            return tableToNode[t.Name] = new GroupNode(t, dependencies, isRoot);
        }
        /// <summary>
        /// Same as the overload above, but drops any dependency whose name is not in tableNames, so
        /// the graph stays inside a chosen subset.
        /// </summary>
        private static GroupNode CreateNode(Table t, Dictionary<string, GroupNode> tableToNode, Boolean isRoot, HashSet<string> tableNames)
        {
            if (tableToNode.TryGetValue(t.Name, out var node))
            {
                node.SetRoot(false);
                return node;
            }
            var dependencies = t.Actions.SelectMany(a => a.Input.Where(m => m.Table != t).Select(m => m.Table)).DistinctBy(f => f.Name).Where(f => tableNames.Contains(f.Name)).Select(d => CreateNode(d, tableToNode, false, tableNames)).ToArray();
            return tableToNode[t.Name] = new GroupNode(t, dependencies, isRoot);
        }
        private static Boolean IsInCycle(GroupNode n, String g, Microsoft.FSharp.Collections.FSharpSet<String> b)
        {
            var obj = n.GetTable().GroupName;
            // A group is added to b only when the walk moves into a different group, so staying
            // inside one group never counts as a cycle. For a path A to B to A, b is {A} at the B
            // node and {A,B} at the second A node, which returns true.
            if (obj != g) { b = b.Add(g); g = obj; }
            return b.Contains(obj) || n.GetDependencies().Any(f => IsInCycle(f, g, b));
        }

        private static GroupNode[] BuildRootNodes(Module m)
        {
            var tableToNode = new Dictionary<string, GroupNode>();
            // The first ToArray runs CreateNode for every table before filtering, so root flags
            // are final when IsRoot is read.
            return m.Tables.Select(f => CreateNode(f, tableToNode, true)).ToArray().Where(f => f.IsRoot).ToArray();
        }
        private static GroupNode[] BuildRootNodes(Table[] g)
        {
            var d = new Dictionary<string, GroupNode>();
            var tableNames = new HashSet<String>(g.Select(a => a.Name));
            return g.Select(t => CreateNode(t, d, true, tableNames)).ToArray().Where(f => f.IsRoot).ToArray();
        }
        /// <summary>
        /// Uses the same group tracking as IsInCycle, but gathers every table whose group was
        /// already left on its path, with dependencies listed before the node itself.
        /// </summary>
        private static List<Table> GetTablesInCycle(GroupNode n, String g, Microsoft.FSharp.Collections.FSharpSet<String> b)
        {
            var obj = n.GetTable().GroupName;
            if (obj != g) { b = b.Add(g); g = obj; }
            var d = n.GetDependencies().SelectMany(f => GetTablesInCycle(f, g, b)).ToList();
            if (b.Contains(obj)) d.Add(n.GetTable());
            return d;
        }
        /// <summary>
        /// Finds the offending tables in the whole module, rebuilds a graph limited to them, and
        /// returns one array of cycle tables per root of that smaller graph.
        /// </summary>
        public static Table[][] GetObjectsThatCauseCyclicalDependency(Module module) => BuildRootNodes(BuildRootNodes(module).SelectMany(f => GetTablesInCycle(f, f.GetTable().GroupName, Microsoft.FSharp.Collections.SetModule.Empty<String>())).DistinctBy(a => a.Name).ToArray())
                                                                                                .Select(a => GetTablesInCycle(a, a.GetTable().GroupName, Microsoft.FSharp.Collections.SetModule.Empty<String>()).ToArray()).ToArray();
        public static Boolean HasCyclicalDependencies(Module module) => BuildRootNodes(module).Any(a => IsInCycle(a, a.GetTable().GroupName, Microsoft.FSharp.Collections.SetModule.Empty<String>()));
        private static String[] FindCycle(GroupNode node, String currentGroup, Microsoft.FSharp.Collections.FSharpList<String> visitedGroups)
        {
            var obj = node.GetTable().GroupName;
            // Cons puts the newest group first, so a path A to B to C gives [C,B,A] when the walk
            // reaches A again.
            if (obj != currentGroup) { visitedGroups = Microsoft.FSharp.Collections.FSharpList<String>.Cons(currentGroup, visitedGroups); currentGroup = obj; }
            if (visitedGroups.Contains(obj))
            {
                // With [C,B,A] and obj A, this yields [C,B,A]: the groups back to the revisited
                // group, then that group.
                var l = visitedGroups.TakeWhile(a => a != obj).ToList(); l.Add(obj);
                return l.ToArray();
            }
            foreach (var dependency in node.GetDependencies()) { var r = FindCycle(dependency, currentGroup, visitedGroups); if (r != null) return r; }
            // Null means no cycle was found under this node, and the caller moves on to the next
            // dependency or root.
            return null!;
        }

        /// <summary>
        /// Takes the first cycle found from any root and returns its first group other than
        /// currentGroup. The result is null when no cycle exists.
        /// </summary>
        public static String GetGroupInCycleDependencyWith(Group currentGroup, Module module) => BuildRootNodes(module).Select(n => FindCycle(n, n.GetTable().GroupName, Microsoft.FSharp.Collections.FSharpList<String>.Empty)).FirstOrDefault(f => f != null)?
                                                                                                                                .FirstOrDefault(g => g != currentGroup.Name)!;

        private sealed partial class GroupNode
        {
            private readonly Table table;
            private readonly GroupNode[] dependencies;
            private bool isRoot;

            public GroupNode(Table table, GroupNode[] dependencies, Boolean isRoot)
            {
                this.table = table;
                this.dependencies = dependencies;
                SetRoot(isRoot);
            }
        }
    }
}
