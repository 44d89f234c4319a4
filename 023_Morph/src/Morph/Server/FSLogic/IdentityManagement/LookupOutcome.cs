/*
 * A three-way result of looking up a user account: Found carries a UserAccountEntity, while
 * Missing and Denied carry nothing. Callers build values with NewFound or the Missing and Denied
 * properties, which hand back shared instances. They inspect values through the Is properties or
 * the numeric Tag (Found 0, Missing 1, Denied 2). Equality and hashing are structural: two
 * outcomes match when their tags match and, for Found, their items compare equal. The nested
 * debug-view classes and __DebugDisplay serve the debugger's display of values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.IdentityManagement;

/// <summary>
/// Abstract base for the case subclasses below; every member that branches on the case tests for
/// _Denied and _Missing by type and treats anything else as Found.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
[global::Microsoft.FSharp.Core.RequireQualifiedAccess]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[Serializable]
internal abstract class LookupOutcome : IEquatable<LookupOutcome>, IStructuralEquatable
{
	[Serializable]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
	[global::System.Diagnostics.DebuggerTypeProxy(typeof(FoundDebugView))]
	internal class Found : LookupOutcome
	{
		[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly UserAccountEntity item;

		[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal Found(UserAccountEntity item)
		{
			this.item = item;
		}

		[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 0, 0)]
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal UserAccountEntity Item
		{
			[global::System.Diagnostics.DebuggerNonUserCode]
			get
			{
				return item;
			}
		}
	}

	[Serializable]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
	[global::System.Diagnostics.DebuggerTypeProxy(typeof(MissingDebugView))]
	internal class _Missing : LookupOutcome
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
		internal _Missing()
		{
		}
	}

	[Serializable]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
	[global::System.Diagnostics.DebuggerTypeProxy(typeof(DeniedDebugView))]
	internal class _Denied : LookupOutcome
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
		internal _Denied()
		{
		}
	}

	/// <summary>
	/// Debugger proxy named by Found's DebuggerTypeProxy attribute; it shows Item in place of the
	/// hidden item field.
	/// </summary>
	[global::System.Runtime.CompilerServices.SpecialName]
	internal class FoundDebugView
	{
		[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Found _obj;

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
		public FoundDebugView(Found obj)
		{
			_obj = obj;
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 0, 0)]
		public UserAccountEntity Item
		{
			[global::System.Diagnostics.DebuggerNonUserCode]
			get
			{
				return _obj.item;
			}
		}
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal class MissingDebugView
	{
		[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal _Missing _obj;

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
		public MissingDebugView(_Missing obj)
		{
			_obj = obj;
		}
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal class DeniedDebugView
	{
		[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal _Denied _obj;

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
		public DeniedDebugView(_Denied obj)
		{
			_obj = obj;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static readonly LookupOutcome _unique_Missing = new _Missing();

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static readonly LookupOutcome _unique_Denied = new _Denied();

	[global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookupOutcome))]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal LookupOutcome()
	{
	}

	[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.UnionCase, 0)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal static LookupOutcome NewFound(UserAccountEntity item)
	{
		return new Found(item);
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal bool IsFound
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		get
		{
			return this is Found;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal static LookupOutcome Missing
	{
		[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.UnionCase, 1)]
		[global::System.Diagnostics.DebuggerNonUserCode]
		get
		{
			return _unique_Missing;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal bool IsMissing
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		get
		{
			return this is _Missing;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal static LookupOutcome Denied
	{
		[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.UnionCase, 2)]
		[global::System.Diagnostics.DebuggerNonUserCode]
		get
		{
			return _unique_Denied;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal bool IsDenied
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		get
		{
			return this is _Denied;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal int Tag
	{
		[global::System.Diagnostics.DebuggerNonUserCode]
		get
		{
			if (!(this is _Denied))
			{
				if (!(this is _Missing))
				{
					return 0;
				}
				return 1;
			}
			return 2;
		}
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal object __DebugDisplay()
	{
		// Backs the DebuggerDisplay attributes on the base and case types, formatting the value
		// through F#'s structured %A printing.
		return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LookupOutcome, string>>(new PrintfFormat<FSharpFunc<LookupOutcome, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
	}

	public override string ToString()
	{
		// Uses F#'s %+A structured format, where the + flag includes non-public members of the
		// value in the text.
		return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LookupOutcome, string>>(new PrintfFormat<FSharpFunc<LookupOutcome, string>, Unit, string, string, LookupOutcome>("%+A")).Invoke(this);
	}

	/// <summary>
	/// Empty cases hash to their tag (Missing 1, Denied 2). Found mixes the item's comparer-aware
	/// hash into a seed of 0. Both shift terms are then 0, so the result is -1640531527 plus the
	/// item hash: an item hash of 1000 gives -1640530527. The sum wraps on overflow under C#'s
	/// default unchecked arithmetic.
	/// </summary>
	public int GetHashCode(IEqualityComparer comp)
	{
		if (!(this is Found found))
		{
			if (!(this is _Denied))
			{
				if (!(this is _Missing))
				{
					return 0;
				}
				return 1;
			}
			return 2;
		}
		int hashSeed = 0;
		hashSeed = -1640531527 + (found.item.GetHashCode(comp) + ((hashSeed << 6) + (hashSeed >> 2)));
		return hashSeed;
	}

	public sealed override int GetHashCode()
	{
		// Delegates to the comparer overload with F#'s default generic equality comparer, so both
		// GetHashCode overloads compute the same way.
		return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
	}

	/// <summary>
	/// Compares tags first, so outcomes of different cases are never equal. With equal tags, a
	/// Found compares its item against the other's through comp, and the empty cases are equal
	/// outright.
	/// </summary>
	internal bool Equals(LookupOutcome obj, IEqualityComparer comp)
	{
		if (this == null)
		{
			if (obj == null)
			{
				return true;
			}
			return false;
		}
		if (obj == null)
		{
			return false;
		}
		int num = (!(this is _Denied)) ? ((!(this is _Missing)) ? 0 : 1) : 2;
		int num2 = (!(obj is _Denied)) ? ((!(obj is _Missing)) ? 0 : 1) : 2;
		if (num == num2)
		{
			if (this is Found found)
			{
				// The cast holds because equal tags with this as Found mean obj is neither _Denied
				// nor _Missing.
				Found found2 = (Found)(object)obj;
				return found.item.Equals(found2.item, comp);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// An argument that isn't a LookupOutcome, including null, returns false before any tag
	/// comparison.
	/// </summary>
	public bool Equals(object obj, IEqualityComparer comp)
	{
		LookupOutcome obj2 = this;
		LookupOutcome obj3 = obj as LookupOutcome;
		if (obj3 != null)
		{
			return obj2.Equals(obj3, comp);
		}
		return false;
	}

	/// <summary>
	/// Same tag-then-item logic as the comparer overload, except the items are compared with the
	/// item's single-argument Equals rather than through a comparer.
	/// </summary>
	public bool Equals(LookupOutcome obj)
	{
		if (this == null)
		{
			if (obj == null)
			{
				return true;
			}
			return false;
		}
		if (obj == null)
		{
			return false;
		}
		int num = (!(this is _Denied)) ? ((!(this is _Missing)) ? 0 : 1) : 2;
		int num2 = (!(obj is _Denied)) ? ((!(obj is _Missing)) ? 0 : 1) : 2;
		if (num == num2)
		{
			if (this is Found found)
			{
				Found found2 = (Found)(object)obj;
				return found.item.Equals(found2.item);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Routes through the typed Equals so both overloads agree; a non-LookupOutcome argument yields
	/// false.
	/// </summary>
	public sealed override bool Equals(object obj)
	{
		LookupOutcome obj2 = obj as LookupOutcome;
		if (obj2 != null)
		{
			return Equals(obj2);
		}
		return false;
	}
}
