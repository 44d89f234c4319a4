/*
 * Represents a column mode with two data-free cases, CellMode with tag 0 and TypedMode with tag 1.
 * Each case is served from a shared static instance, and every equality, hash and ordering member
 * looks only at the tag, so instances with the same tag are equal. ToString and the debugger
 * display both render through F# "%+A" formatting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		[CompilationMapping(SourceConstructFlags.SumType)]
		[DebuggerDisplay("{__DebugDisplay(),nq}")]
		[Serializable]
		public sealed class ProtoColumnMode : IEquatable<ProtoColumnMode>, IStructuralEquatable, IComparable<ProtoColumnMode>, IComparable, IStructuralComparable
		{
			[SpecialName]
			[DebuggerNonUserCode]
			internal object __DebugDisplay()
			{
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProtoColumnMode, string>>(new PrintfFormat<FSharpFunc<ProtoColumnMode, string>, Unit, string, string, string>("%+A")).Invoke(this);
			}

			public override string ToString()
			{
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProtoColumnMode, string>>(new PrintfFormat<FSharpFunc<ProtoColumnMode, string>, Unit, string, string, ProtoColumnMode>("%+A")).Invoke(this);
			}

			/// <summary>
			/// Orders by tag difference: CellMode.CompareTo(TypedMode) is 0 - 1 = -1, the reverse
			/// gives 1, and equal tags give 0. A null argument sorts below any instance, so the
			/// result is 1.
			/// </summary>
			public int CompareTo(ProtoColumnMode obj)
			{
				if (this == null)
				{
					if (obj == null) {
						return 0;
					}
					return -1;
				}
				if (obj != null)
				{
					int tag = this._tag;
					int tag2 = obj._tag;
					if (tag != tag2) {
						return tag - tag2;
					}
					return 0;
				}
				return 1;
			}

			/// <summary>
			/// Casts first, so an argument of another type throws InvalidCastException; null casts
			/// to null and yields 1.
			/// </summary>
			public int CompareTo(object obj)
			{
				return this.CompareTo((ProtoColumnMode)obj);
			}

			/// <summary>
			/// The comparer is ignored, and the ordering is the same tag difference as in the typed
			/// overload.
			/// </summary>
			public int CompareTo(object obj, IComparer comp)
			{
				ProtoColumnMode protoColumnMode = (ProtoColumnMode)obj;
				if (this == null)
				{
					if ((ProtoColumnMode)obj == null) {
						return 0;
					}
					return -1;
				}
				if ((ProtoColumnMode)obj != null)
				{
					int tag = this._tag;
					int tag2 = protoColumnMode._tag;
					if (tag != tag2) {
						return tag - tag2;
					}
					return 0;
				}
				return 1;
			}

			/// <summary>
			/// The comparer is ignored, and the hash is the tag itself, 0 or 1.
			/// </summary>
			public int GetHashCode(IEqualityComparer comp)
			{
				if (this == null) {
					return 0;
				}
				return this._tag;
			}

			/// <summary>
			/// XORs the tag hash with a fixed constant, so the two cases still hash differently and
			/// equal tags hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				return -100157782 ^ this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Any object that is not a ProtoColumnMode, including null, is unequal to an instance.
			/// </summary>
			public bool Equals(object obj, IEqualityComparer comp)
			{
				if (this != null)
				{
					ProtoColumnMode protoColumnMode = obj as ProtoColumnMode;
					if (protoColumnMode != null) {
						int tag = this._tag;
						int tag2 = protoColumnMode._tag;
						return tag == tag2;
					}
					return false;
				}
				return !(obj != null);
			}

			public bool Equals(ProtoColumnMode obj)
			{
				if (this != null)
				{
					if (obj != null) {
						return this._tag == obj._tag;
					}
					return false;
				}
				return !(obj != null);
			}

			/// <summary>
			/// Null or a different type returns false before any tag comparison.
			/// </summary>
			public override bool Equals(object obj)
			{
				ProtoColumnMode protoColumnMode = obj as ProtoColumnMode;
				return protoColumnMode != null && this.Equals(protoColumnMode);
			}

			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public static ProtoColumnMode CellMode
			{
				[DebuggerNonUserCode]
				get
				{
					return CellTag;
				}
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public bool IsCellMode
			{
				[DebuggerNonUserCode]
				get
				{
					return this.Tag == 0;
				}
			}

			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public static ProtoColumnMode TypedMode
			{
				[DebuggerNonUserCode]
				get
				{
					return TypedTag;
				}
			}

			[DebuggerNonUserCode]
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public bool IsTypedMode
			{
				[DebuggerNonUserCode]
				get
				{
					return this.Tag == 1;
				}
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int Tag
			{
				[DebuggerNonUserCode]
				get
				{
					return this._tag;
				}
			}

			/// <summary>
			/// Holds 0 for CellMode and 1 for TypedMode, and is the only value that Tag, equality,
			/// hashing and ordering read.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly int _tag;

			/// <summary>
			/// The shared instance that CellMode returns on every access; TypedTag plays the same
			/// role for TypedMode.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal static readonly ProtoColumnMode CellTag = new ProtoColumnMode(0);

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal static readonly ProtoColumnMode TypedTag = new ProtoColumnMode(1);

			/// <summary>
			/// Internal, so outside code reaches the cases only through CellMode and TypedMode.
			/// </summary>
			[DebuggerNonUserCode]
			internal ProtoColumnMode(int _tag)
			{
				this._tag = _tag;
			}
		}
}
