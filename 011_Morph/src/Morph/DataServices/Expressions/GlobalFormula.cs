/*
 * Pairs a formula's metadata with a delegate that produces a cell, as an immutable record whose
 * equality and hashing cover both fields. Both fields are set once by the constructor and read
 * back through getters. The overloads that take an IEqualityComparer pass that comparer down to
 * both fields, while the parameterless forms use the default generic comparer or plain equality.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions
{
	[Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	public sealed class GlobalFormula : IEquatable<GlobalFormula>, IStructuralEquatable
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal FormulaMetaInfo metaInfo;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal Func<Morph.FSContracts.Cell> execute;

		[TypeMemberAccess(
			DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields |
			DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
			typeof(GlobalFormula))]
		public GlobalFormula(
			FormulaMetaInfo metaInfo,
			Func<Morph.FSContracts.Cell> execute)
		{
			this.metaInfo = metaInfo;
			this.execute = execute;
		}

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public FormulaMetaInfo MetaInfo
		{
			[System.Diagnostics.DebuggerNonUserCode]
			get { return this.metaInfo; }
		}
		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public Func<Morph.FSContracts.Cell> Execute
		{
			[System.Diagnostics.DebuggerNonUserCode]
			get { return this.execute; }
		}

		public override string ToString()
		{
			// The text comes from a format string fetched at run time and is filled in with this
			// instance.
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GlobalFormula, string>>(
				new PrintfFormat<FSharpFunc<GlobalFormula, string>, Unit, string, string, GlobalFormula>(
					FormatStringSource.awh(-1288353767)
					)
				).Invoke(this);
		}

		public int GetHashCode(IEqualityComparer comp)
		{
			if (this == null) { return 0; }
			int hash = 0;
			// Starting from 0, the shifts add nothing, so after this step the hash is the constant
			// plus the delegate's hash under the given comparer.
			hash = -1640531527 +
				(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Func<Morph.FSContracts.Cell>>(comp, this.execute) +
				((hash << 6) + (hash >> 2)));
			// The metadata hash is mixed in second, on top of the shifted running hash, so
			// changing the order of these steps would change every hash value.
			hash = -1640531527 +
				(this.metaInfo.GetHashCode(comp) +
				((hash << 6) + (hash >> 2)));
			return hash;
		}

		public sealed override int GetHashCode()
		{
			var comp = LanguagePrimitives.GenericEqualityComparer;
			return GetHashCode(comp);
		}

		public bool Equals(GlobalFormula obj, IEqualityComparer comp)
		{
			if (this == null) { return obj == null; }
			if (obj == null) { return false; }
			else
			{
				var b_1 = this.metaInfo;
				var b_2 = obj.metaInfo;
				// Metadata is compared first, and the delegate comparison runs only when metadata
				// matches, because && short-circuits.
				return b_1.Equals(b_2, comp) &&
				LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Func<Morph.FSContracts.Cell>>(
				comp, this.execute, obj.execute);
			}
		}

		public bool Equals(object obj, IEqualityComparer comp)
		{
			var that = obj as GlobalFormula;
			// A null argument or one of another type gives false instead of throwing.
			return that != null && Equals(that, comp);
		}

		public bool Equals(GlobalFormula obj)
		{
			if (this == null) { return obj == null; }
			if (obj == null) { return false; }
			else
				return ((this.metaInfo).Equals(obj.metaInfo) &&
				LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Func<Morph.FSContracts.Cell>>(
				this.execute, obj.execute));
		}

		public sealed override bool Equals(object obj)
		{
			var that = obj as GlobalFormula;
			return that != null && Equals(that);
		}
	}
}
