using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Topological ordering of named nodes by their dependencies, in layers: each layer holds the
    /// nodes whose dependencies all stand in earlier layers (or are outside names to ignore).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Toposort
    {
        /// <summary>
        /// The outcome of a layered sort: the layers, a dependency that names no node, or a cycle.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ToposortResult : IEquatable<ToposortResult>
        {
            public static class Tags
            {
                public const int Layers = 0;
                public const int UnknownNode = 1;
                public const int Cycle = 2;
            }

            internal ToposortResult() { }

            public abstract int Tag { get; }

            public bool IsLayers => Tag == Tags.Layers;

            public bool IsUnknownNode => Tag == Tags.UnknownNode;

            public bool IsCycle => Tag == Tags.Cycle;

            public static ToposortResult NewLayers(string[][] value) => new Layers(value);

            public static ToposortResult NewUnknownNode(string node) => new UnknownNode(node);

            public static ToposortResult Cycle { get; } = new CycleCase();

            public abstract bool Equals(ToposortResult other);

            public override bool Equals(object obj) => obj is ToposortResult other && Equals(other);

            public abstract override int GetHashCode();

            [Serializable]
            public sealed class Layers : ToposortResult
            {
                internal Layers(string[][] value) { Value = value; }

                public string[][] Value { get; }

                public override int Tag => Tags.Layers;

                public override bool Equals(ToposortResult other) =>
                    other is Layers layers && Value.Length == layers.Value.Length
                    && Value.Zip(layers.Value, (a, b) => a.SequenceEqual(b)).All(x => x);

                public override int GetHashCode() => Value.Aggregate(Tag, (h, layer) => layer.Aggregate(h * 31 + layer.Length, (g, s) => g * 31 + (s?.GetHashCode() ?? 0)));
            }

            [Serializable]
            public sealed class UnknownNode : ToposortResult
            {
                internal UnknownNode(string node) { Node = node; }

                public string Node { get; }

                public override int Tag => Tags.UnknownNode;

                public override bool Equals(ToposortResult other) => other is UnknownNode unknown && string.Equals(Node, unknown.Node);

                public override int GetHashCode() => Tag * 31 + (Node?.GetHashCode() ?? 0);
            }

            [Serializable]
            internal sealed class CycleCase : ToposortResult
            {
                public override int Tag => Tags.Cycle;

                public override bool Equals(ToposortResult other) => other is CycleCase;

                public override int GetHashCode() => Tag;
            }
        }

        /// <summary>
        /// Sorts the nodes (name, names it depends on) into layers. A dependency named in
        /// <paramref name="ignored"/> is taken as given; any other dependency that is no node gives
        /// UnknownNode, and nodes that depend on each other give Cycle. Within a layer the nodes keep
        /// their order of the input.
        /// </summary>
        public static ToposortResult layeredToposortWithFilter(Tuple<string, string[]>[] nodes, HashSet<string> ignored)
        {
            var names = new HashSet<string>(nodes.Select(n => n.Item1));
            var pending = new List<Tuple<string, string[]>>();
            foreach (var node in nodes)
            {
                var dependencies = node.Item2.Where(d => !ignored.Contains(d)).ToArray();
                foreach (var dependency in dependencies)
                {
                    if (!names.Contains(dependency))
                        return new ToposortResult.UnknownNode(dependency);
                }
                pending.Add(Tuple.Create(node.Item1, dependencies));
            }
            var placed = new HashSet<string>();
            var layers = new List<string[]>();
            while (pending.Count > 0)
            {
                var layer = pending.Where(n => n.Item2.All(placed.Contains)).ToArray();
                if (layer.Length == 0)
                    return ToposortResult.Cycle;
                foreach (var node in layer)
                {
                    placed.Add(node.Item1);
                    pending.Remove(node);
                }
                layers.Add(layer.Select(n => n.Item1).ToArray());
            }
            return new ToposortResult.Layers(layers.ToArray());
        }
    }
}
