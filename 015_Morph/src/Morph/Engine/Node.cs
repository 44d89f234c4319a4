/*
 * An F# record used as a graph node: an action, its outgoing connections, visited and hub flags,
 * and an optional Hub. Only Action is read-only, so traversals can mark nodes visited, flag hubs
 * and replace connections in place. Equality and hashing are structural over all five fields, so
 * two distinct Node objects with equal contents compare equal. Because the settable fields also
 * feed the hash, a node's hash changes whenever one of them is set.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Quotations;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
	[Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	public sealed class Node : IEquatable<Node>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal ActionBase dvc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpList<Node> dvd;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public bool dve;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public bool dvf;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpOption<Hub> dvg;

		/// <summary>
		/// The arguments map in order to the Action, Connections, IsVisited, IsHub and Hub
		/// properties.
		/// </summary>
		public Node(ActionBase action, FSharpList<Node> connections, bool isVisited, bool isHub, FSharpOption<Hub> hub)
		{
			dvc = action;
			dvd = connections;
			dve = isVisited;
			dvf = isHub;
			dvg = hub;
		}

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public ActionBase Action
		{
			get
			{
				return dvc;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public FSharpList<Node> Connections
		{
			get
			{
				return dvd;
			}
			set
			{
				dvd = value;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public bool IsVisited
		{
			get
			{
				return dve;
			}
			set
			{
				dve = value;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 3)]
		public bool IsHub
		{
			get
			{
				return dvf;
			}
			set
			{
				dvf = value;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 4)]
		public FSharpOption<Hub> Hub
		{
			get
			{
				return dvg;
			}
			set
			{
				dvg = value;
			}
		}

		public override string ToString()
		{
			// Formats the node through an F# printf format read from fp.cja, applied to this
			// instance.
			return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Node, string>, Unit, string, string, Node>(fp.cja(-1604462969))).Invoke(this);
		}

		/// <summary>
		/// Folds the five fields in reverse order (Hub, IsHub, IsVisited, Connections, Action);
		/// each step adds the field's hash and (num &lt;&lt; 6) + (num &gt;&gt; 2) to a fixed
		/// constant. Starting at num = 0 with a Hub hash of h, the first step yields the constant
		/// plus h; each boolean contributes 1 or 0.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			if (this == null)
			{
				return 0;
			}
			int num = 0;
			num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dvg) + ((num << 6) + (num >> 2)));
			num = -1640531527 + ((dvf ? 1 : 0) + ((num << 6) + (num >> 2)));
			num = -1640531527 + ((dve ? 1 : 0) + ((num << 6) + (num >> 2)));
			num = -1640531527 + (dvd.GetHashCode(comp) + ((num << 6) + (num >> 2)));
			return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, dvc) + ((num << 6) + (num >> 2)));
		}

		public sealed override int GetHashCode()
		{
			// Uses F#'s generic equality comparer, so the hash agrees with the structural Equals.
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		/// <summary>
		/// Returns false for any object that is not a Node; Connections is compared element by
		/// element through the list's own comparer-aware Equals.
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				Node node = obj as Node;
				if (node != null)
				{
					return (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dvc, node.dvc) && dvd.Equals(node.dvd, comp) && dve == node.dve && dvf == node.dvf) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dvg, node.dvg);
				}
				return false;
			}
			return obj == null;
		}

		/// <summary>
		/// Uses F#'s equivalence-relation equality for Action, Connections and Hub, under which a
		/// floating NaN is treated as equal to itself.
		/// </summary>
		public bool Equals(Node obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					return (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dvc, obj.dvc) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dvd, obj.dvd) && dve == obj.dve && dvf == obj.dvf) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dvg, obj.dvg);
				}
				return false;
			}
			return obj == null;
		}

		public sealed override bool Equals(object obj)
		{
			// Anything that is not a Node, including null, is unequal.
			Node node = obj as Node;
			if (node != null)
			{
				return Equals(node);
			}
			return false;
		}
	}
}
