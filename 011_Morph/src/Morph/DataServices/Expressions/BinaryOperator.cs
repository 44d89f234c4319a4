/*
 * Represents the operator of a binary expression as one of thirteen tagged values, covering
 * arithmetic, string concatenation, comparison and logical operators. Each case is one shared
 * instance held in a static field and handed out by a static property, and an integer tag tells
 * the cases apart. Equality, hashing and ordering read only that tag, so instances with the same
 * tag are interchangeable, and cases sort in tag order from Div to And. The CompilationMapping
 * attributes let F# reflection and F# printf treat the class as a union with field-less cases, and
 * ToString and the debugger display depend on that.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;

using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Reflection;
using Newtonsoft.Json;

namespace Morph.DataServices.Expressions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// SumType marks the class as an F# union for FSharp.Reflection, and DebuggerDisplay calls
    /// __DebugDisplay, with nq stopping the debugger from quoting the result.
    /// </summary>
    [Serializable]
	[StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
	[CompilationMapping( SourceConstructFlags.SumType )]
	[DebuggerDisplay( "{__DebugDisplay(),nq}" )]
	public sealed class BinaryOperator : IEquatable<BinaryOperator>, IComparable<BinaryOperator>, IComparable, IStructuralEquatable, IStructuralComparable
	{
		/// <summary>
		/// Holds a value from 0 to 12 that identifies the case, and it never changes after
		/// construction; every comparison, hash and Is check reads it.
		/// </summary>
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal readonly int _tag;

		/// <summary>
		/// One instance per case is created when the class is initialized, and the public
		/// properties return these shared instances, so callers normally never construct their own.
		/// </summary>
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator DivCase = new BinaryOperator( 0 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator MulCase = new BinaryOperator( 1 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator ConcatCase = new BinaryOperator( 2 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator AddCase = new BinaryOperator( 3 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator SubtractCase = new BinaryOperator( 4 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator GreaterCase = new BinaryOperator( 5 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator GreaterEqualCase = new BinaryOperator( 6 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator LessCase = new BinaryOperator( 7 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator LessEqualCase = new BinaryOperator( 8 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator EqualCase = new BinaryOperator( 9 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator NotEqualCase = new BinaryOperator( 10 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator OrCase = new BinaryOperator( 11 );

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		internal static readonly BinaryOperator AndCase = new BinaryOperator( 12 );

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Div
		{
			// The union case index on each getter must match the tag passed to the matching static
			// field, or F# reflection would map a case to the wrong tag.
			[CompilationMapping( SourceConstructFlags.UnionCase, 0 )]
			get { return DivCase; }
		}

		/// <summary>
		/// Each IsX property checks the tag rather than the reference, so it also holds for any
		/// other instance built with the same tag.
		/// </summary>
		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsDiv => Tag == 0;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Mul
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 1 )]
			get { return MulCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsMul => Tag == 1;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Concat
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 2 )]
			get { return ConcatCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsConcat => Tag == 2;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Add
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 3 )]
			get { return AddCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsAdd => Tag == 3;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Subtract
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 4 )]
			get { return SubtractCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsSubtract => Tag == 4;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Greater
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 5 )]
			get { return GreaterCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsGreater => Tag == 5;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator GreaterEqual
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 6 )]
			get { return GreaterEqualCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsGreaterEqual => Tag == 6;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Less
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 7 )]
			get { return LessCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsLess => Tag == 7;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator LessEqual
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 8 )]
			get { return LessEqualCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsLessEqual => Tag == 8;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Equal
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 9 )]
			get { return EqualCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsEqual => Tag == 9;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator NotEqual
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 10 )]
			get { return NotEqualCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsNotEqual => Tag == 10;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator Or
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 11 )]
			get { return OrCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsOr => Tag == 11;

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public static BinaryOperator And
		{
			[CompilationMapping( SourceConstructFlags.UnionCase, 12 )]
			get { return AndCase; }
		}

		[DebuggerNonUserCode] [DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public bool IsAnd => Tag == 12;

		/// <summary>
		/// Being internal, the constructor lets only this assembly create instances, so outside
		/// code can use only the thirteen shared cases.
		/// </summary>
		[DebuggerNonUserCode]
		internal BinaryOperator( int tag )
		{
			_tag = tag;
		}

		[DebuggerNonUserCode]
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		public int Tag => _tag;

		/// <summary>
		/// Used only through the DebuggerDisplay attribute; it applies F# structured formatting to
		/// this value.
		/// </summary>
		[SpecialName]
		[DebuggerNonUserCode]
		internal object __DebugDisplay()
		{
			var format = new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<BinaryOperator, string>, Unit, string, string, string>( "%+0.8A" );
			return PrintFormatToString( format ).Invoke( this );
		}

		/// <summary>
		/// F# %A formatting prints a field-less union case by its case name, so Add.ToString()
		/// gives "Add".
		/// </summary>
		public override string ToString()
		{
			var format = new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<BinaryOperator, string>, Unit, string, string, BinaryOperator>( "%+A" );
			return PrintFormatToString( format ).Invoke( this );
		}

		/// <summary>
		/// Orders by tag, so with tags 0 to 12 the subtraction cannot overflow; a null argument
		/// sorts before any case and gets 1 back.
		/// </summary>
		public int CompareTo( BinaryOperator obj )
		{
			if ( this == null )
			{
				if ( obj == null )
				{
					return 0;
				}
				return -1;
			}
			if ( obj == null )
			{
				return 1;
			}
			var num = _tag;
			var num2 = obj._tag;
			if ( num == num2 )
			{
				return 0;
			}
			// The sign carries the result: Add (3) against Greater (5) gives 3 - 5 = -2, so Add
			// sorts first.
			return num - num2;
		}

		/// <summary>
		/// The cast throws InvalidCastException when obj is not a BinaryOperator, and a null obj
		/// becomes a null reference that CompareTo ranks below this case.
		/// </summary>
		public int CompareTo( object obj )
		{
			return CompareTo( (BinaryOperator)obj );
		}

		/// <summary>
		/// The comparer argument is never read; the ordering matches the typed CompareTo.
		/// </summary>
		public int CompareTo( object obj, IComparer comp )
		{
			// Casting before the null check is fine because a null obj casts to null, and the
			// check that follows returns 1 for it.
			var binaryOperator = (BinaryOperator)obj;
			if ( this == null )
			{
				if ( obj == null )
				{
					return 0;
				}
				return -1;
			}
			if ( obj == null )
			{
				return 1;
			}
			var num = _tag;
			var num2 = binaryOperator._tag;
			if ( num == num2 )
			{
				return 0;
			}
			return num - num2;
		}

		/// <summary>
		/// The hash is the tag itself, so equal cases hash alike and the thirteen cases get
		/// thirteen distinct hashes; the comparer argument is not used.
		/// </summary>
		public int GetHashCode( IEqualityComparer comp )
		{
			if ( this != null )
			{
				return _tag;
			}
			return 0;
		}
		/// <summary>
		/// Passes the F# generic comparer only to satisfy the structural overload, which ignores
		/// it, so the result is still the tag.
		/// </summary>
		public sealed override int GetHashCode()
		{
			return GetHashCode( LanguagePrimitives.GenericEqualityComparer );
		}

		/// <summary>
		/// Accepts any object, and null or any other type gives false, not an exception.
		/// </summary>
		public bool Equals( object obj, IEqualityComparer comp )
		{
			if ( this == null )
			{
				return obj == null;
			}
			if ( !( obj is BinaryOperator ) )
			{
				return false;
			}
			var num = _tag;
			var num2 = ( ( BinaryOperator )obj )._tag;
			return num == num2;
		}
		/// <summary>
		/// Two instances are equal when their tags match, whether or not they are the same
		/// reference.
		/// </summary>
		public bool Equals( BinaryOperator obj )
		{
			if ( this == null )
			{
				return obj == null;
			}
			if ( obj == null )
			{
				return false;
			}
			var num = _tag;
			var num2 = obj._tag;
			return num == num2;
		}

		/// <summary>
		/// The as cast turns null and foreign types into false before the typed Equals compares
		/// tags.
		/// </summary>
		public sealed override bool Equals( object obj )
		{
			var binaryOperator = obj as BinaryOperator;
			if ( binaryOperator != null )
			{
				return Equals( binaryOperator );
			}
			return false;
		}
	}
}
