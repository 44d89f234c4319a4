/*
 * Classifies a field's column from a sample of its cells, using small predicate objects that test
 * a cell's tag and numeric value. suggestColumnTypeWithConfig counts the sampled cells that are
 * date-range numbers, numbers and text, and picks the first category that reaches the confidence
 * share. SuggestNumberFormat uses a narrower date range to decide whether the numbers should be
 * shown as dates.
 */
namespace Morph.FSContracts;

using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class TypeDetector
{
	public static ColumnFormat SuggestNumberFormat(Field field)
	{
		var sample = field.Sample(20, true);
		var recentDateCount = ArrayModule.Filter<Cell>(new TypeDetector.IsRecentDateSerial(), sample).Length;
		// An empty sample yields NoFormat; otherwise 16 recent-date cells out of 20 gives 0.8,
		// which is not below 0.8, so the date format is chosen.
		return sample.Length == 0 || (double) recentDateCount / (double) sample.Length < 0.8 ? ColumnFormat.NoFormat : ColumnFormat.DateDDMMMYYYY;
	}

	/// <summary>
	/// True for fractional values or values beyond the Int32 range, so 2.5 and 3000000000 are true
	/// while -7 is false.
	/// </summary>
	internal static bool IsOutsideInt32(decimal a) => decimal.Truncate(a) != a || a > Convert.ToDecimal(int.MaxValue) || a < Convert.ToDecimal(int.MinValue);

	[CompilationArgumentCounts(new int[] {1, 1, 1})]
	public static ColumnType suggestColumnTypeWithConfig(int sampleSize, double confidencePercentage, Field field) {
		var cArrSample = field.Sample(sampleSize, true);
		var cArr = cArrSample;
		var fSharpTypeFun = new TypeDetector.ArrayLengthTypeFunc();
		double length = cArr.Length;
		cArr = ArrayModule.Filter<Cell>(new TypeDetector.IsDateSerial(), cArrSample);
		var fSharpFuncAction = (FSharpFunc<Cell[], double>) fSharpTypeFun.Specialize<Cell>();
		double cellCount = cArr.Length;
		cArr = ArrayModule.Filter<Cell>(new TypeDetector.IsNumber(), cArrSample);
		var fSharpFuncAction1 = (FSharpFunc<Cell[], double>) fSharpTypeFun.Specialize<Cell>();
		double numberCellCount = cArr.Length;
		cArr = ArrayModule.Filter<Cell>(new TypeDetector.IsText(), cArrSample);
		var fSharpFuncAction2 = (FSharpFunc<Cell[], double>) fSharpTypeFun.Specialize<Cell>();
		double textCellCount = cArr.Length;
		// Dates are tested before numbers because every date-range cell is also a number. An empty
		// sample gives Mixed, and a single number failing the integer test makes the column Number
		// rather than Integer.
		return 0d == length ? ColumnType.Mixed : (cellCount >= length * confidencePercentage ? ColumnType.Date : (numberCellCount >= length * confidencePercentage ? (ArrayModule.Exists<Cell>(new TypeDetector.IsNonInteger(), cArrSample) ? ColumnType.Number : ColumnType.Integer) : (textCellCount >= length * confidencePercentage ? ColumnType.Text : ColumnType.Mixed)));
	}

	[Serializable]
	internal sealed class ArrayLengthTypeFunc : FSharpTypeFunc
	{
		[DebuggerNonUserCode]
		internal ArrayLengthTypeFunc()
		{
		}

		[DebuggerNonUserCode]
		public override object Specialize<T>() => new TypeDetector.ArrayLength<T>(this);
	}

	[Serializable]
	internal sealed class ArrayLength<T> : FSharpFunc<T[], double>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public TypeDetector.ArrayLengthTypeFunc typeFunc;

		[DebuggerNonUserCode]
		internal ArrayLength(TypeDetector.ArrayLengthTypeFunc b)
		{
			this.typeFunc = b;
		}

		public override double Invoke(T[] b) => b.Length;
	}

	[Serializable]
	internal sealed class IsRecentDateSerial : FSharpFunc<Cell, bool>
	{
		[DebuggerNonUserCode]
		internal IsRecentDateSerial()
		{
		}

		/// <summary>
		/// Accepts only number cells strictly between 25569 and 47484, which lies inside
		/// IsDateSerial's range, so 30000 passes both while 20000 passes only IsDateSerial.
		/// </summary>
		public override bool Invoke(Cell a) => a.Tag == 4 && ((Cell.Number) a).item > 25569M && ((Cell.Number) a).item < 47484M;
	}

	[Serializable]
	internal sealed class IsDateSerial : FSharpFunc<Cell, bool>
	{
		[DebuggerNonUserCode]
		internal IsDateSerial()
		{
		}

		/// <summary>
		/// The bounds are exclusive, so exactly 10959 or 65747 is not counted.
		/// </summary>
		public override bool Invoke(Cell a) => a.Tag == 4 && ((Cell.Number) a).item > 10959M && ((Cell.Number) a).item < 65747M;
	}

	[Serializable]
	internal sealed class IsNumber : FSharpFunc<Cell, bool>
	{
		[DebuggerNonUserCode]
		internal IsNumber()
		{
		}

		public override bool Invoke(Cell a) => a.Tag == 4;
	}

	[Serializable]
	internal sealed class IsNonInteger : FSharpFunc<Cell, bool>
	{
		[DebuggerNonUserCode]
		internal IsNonInteger()
		{
		}

		public override bool Invoke(Cell a) => a.Tag == 4 && TypeDetector.IsOutsideInt32(((Cell.Number) a).item);
	}

	[Serializable]
	internal sealed class IsText : FSharpFunc<Cell, bool>
	{
		[DebuggerNonUserCode]
		internal IsText()
		{
		}

		public override bool Invoke(Cell a) => a.Tag == 3;
	}
}
