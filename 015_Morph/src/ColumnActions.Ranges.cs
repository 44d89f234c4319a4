using System;
using Morph.FSContracts;

internal static partial class ColumnActions {
	internal sealed partial class ColumnComputeContext {
		/// <summary>
		/// The body of the parallel pass of BuildCompressedColumn: computes the formula for each
		/// vocabulary entry of the half-open range on the sample dataset, into the same slot of Cells.
		/// </summary>
		internal void ComputeRange(Tuple<int, int> range) {
			Cell[] cells = Cells.contents;
			for (int index = range.Item1; index < range.Item2; index++) {
				Token.ThrowIfCancellationRequested();
				cells[index] = Formula.Execute.Invoke(index, Dataset);
			}
		}
	}

	internal sealed partial class ColumnFillState {
		/// <summary>
		/// The body of the general parallel pass of EvaluateColumn: computes the formula for each row
		/// of the half-open range into Cells.
		/// </summary>
		internal void FillRange(Tuple<int, int> range) {
			for (int row = range.Item1; row < range.Item2; row++) {
				Token.ThrowIfCancellationRequested();
				Cells[row] = Formula.Execute.Invoke(row, SourceDataset);
			}
		}
	}
}
