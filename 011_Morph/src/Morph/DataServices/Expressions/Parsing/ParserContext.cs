/*
 * Holds the parser's state as a pair of the declared variable names and the lexer, and gives that
 * pair structural equality, ordering and hashing. Comparison orders by the variable list first and
 * uses the lexer only to break ties. Equality and hashing look at both fields. The overloads that
 * take an explicit comparer pass it down to both fields, while the parameterless ones use the F#
 * generic comparer or equality comparer.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Lexing;

namespace Morph.DataServices.Expressions
{
	namespace Parsing
	{
		[System.Serializable]
		[CompilationMapping(SourceConstructFlags.RecordType)]
		public sealed class ParserContext : IEquatable<ParserContext>, System.Collections.IStructuralEquatable, IComparable<ParserContext>, IComparable, System.Collections.IStructuralComparable
		{
			/// <summary>
			/// Within this class it is assigned only in the constructor, so changing the declared
			/// variables means building a new context.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Microsoft.FSharp.Collections.FSharpList<string> declaredVariables;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Lexer lexer;

			[TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ParserContext))]
			public ParserContext(Microsoft.FSharp.Collections.FSharpList<string> declaredVariables, Lexer lexer)
			{
				this.declaredVariables = declaredVariables;
				this.lexer = lexer;
			}

			[CompilationMapping(SourceConstructFlags.Field, 0)]
			public Microsoft.FSharp.Collections.FSharpList<string> DeclaredVariables
			{
				[DebuggerNonUserCode]
				get
				{
					return declaredVariables;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1)]
			public Lexer Lexer
			{
				[DebuggerNonUserCode]
				get
				{
					return lexer;
				}
			}

			public override string ToString()
			{
				// Formats the whole record through an F# printf format that is applied to this
				// instance.
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ParserContext, string>>(new PrintfFormat<FSharpFunc<ParserContext, string>, Unit, string, string, ParserContext>(FormatStringSource.awh(-1288353767))).Invoke(this);
			}

			public int CompareTo(ParserContext obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						// The variable lists decide the order, and the lexer is consulted only
						// when they compare equal.
						int num = declaredVariables.CompareTo(obj.declaredVariables, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
						if (num < 0)
						{
							return num;
						}
						if (num > 0)
						{
							return num;
						}
						return lexer.CompareTo(obj.lexer, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
					}
					// A null argument sorts before any instance, so a non-null context compares
					// greater than null.
					return 1;
				}
				if (obj != null)
				{
					return -1;
				}
				return 0;
			}

			public int CompareTo(object obj)
			{
				// The cast throws InvalidCastException when obj is some other type instead of
				// returning a result.
				return CompareTo((ParserContext)obj);
			}

			public int CompareTo(object obj, System.Collections.IComparer comp)
			{
				ParserContext b = (ParserContext)obj;
				if (this != null)
				{
					if (b != null)
					{
						int num = declaredVariables.CompareTo(b.declaredVariables, comp);
						if (num < 0)
						{
							return num;
						}
						if (num > 0)
						{
							return num;
						}
						return lexer.CompareTo(b.lexer, comp);
					}
					return 1;
				}
				if (b != null)
				{
					return -1;
				}
				return 0;
			}

			public int GetHashCode(System.Collections.IEqualityComparer comp)
			{
				if (this != null)
				{
					int num = 0;
					// Mixes in the lexer hash first and the variable list second. Starting from 0,
					// the first step yields the constant plus the lexer hash. That value, shifted
					// left 6 and right 2, is then added into the second step, so the order of the
					// two fields affects the result.
					num = -1640531527 + (lexer.GetHashCode(comp) + ((num << 6) + (num >> 2)));
					return -1640531527 + (declaredVariables.GetHashCode(comp) + ((num << 6) + (num >> 2)));
				}
				return 0;
			}

			public sealed override int GetHashCode()
			{
				return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
			}

			public bool Equals(ParserContext obj, System.Collections.IEqualityComparer comp)
			{
				if (this != null)
				{
					if (obj != null)
					{
						// Short-circuits, so the lexer is compared only when the variable lists
						// are equal under comp.
						if (declaredVariables.Equals(obj.declaredVariables, comp))
						{
							return lexer.Equals(obj.lexer, comp);
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			public bool Equals(object obj, System.Collections.IEqualityComparer comp)
			{
				ParserContext b = this;
				object obj2 = obj;
				// Null or an object of any other type is treated as unequal instead of throwing,
				// unlike CompareTo(object).
				ParserContext parserContext = obj2 as ParserContext;
				if (parserContext != null)
				{
					return b.Equals(parserContext, comp);
				}
				return false;
			}

			public bool Equals(ParserContext obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						// Compares the lists structurally, element by element, before comparing
						// the lexers.
						if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Collections.FSharpList<string>>(declaredVariables, obj.declaredVariables))
						{
							return lexer.Equals(obj.lexer);
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			public sealed override bool Equals(object obj)
			{
				object obj2 = obj;
				ParserContext parserContext = obj2 as ParserContext;
				if (parserContext != null)
				{
					// Routes through the typed overload, so both Equals forms agree with each
					// other and with GetHashCode.
					return Equals(parserContext);
				}
				return false;
			}
		}
	}
}
