using System;
using System.Runtime.CompilerServices;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;
using ParquetSharp;

/// <summary>
/// Base for column writers; a subclass supplies the value type and writes each row's value through
/// the given ParquetSharp ColumnWriter.
/// </summary>
internal abstract class ParquetColumnWriterBase
{
	protected ColumnBase column;
	protected ParquetExportColumn exportColumn;
	protected int columnIndex;
	/// <summary>
	/// Never assigned in this class, so it stays false unless a derived type sets it by other
	/// means.
	/// </summary>
	private readonly bool isSkipped;

	internal abstract System.Type GetDataType();

	internal abstract void WriteValue(int rowIndex, ColumnWriter columnWriter);

	protected ParquetColumnWriterBase()
	{
	}

	internal bool IsSkipped() => isSkipped;

	/// <summary>
	/// Handles the situation when the value in the Freeway column does not match the type in the Parquet column.
	/// Numeric values always fail; other values fail unless the Parquet column is optional and the mismatch is configured to be ignored.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal void ValidateCell(Cell freewaysCell, int rowIndex)
	{
		// Numbers are rejected before the optional and mismatch settings are checked, so no
		// setting lets a numeric mismatch through.
		if (freewaysCell is Cell.Number)
		{
			throw new InvalidOperationException(
				String.Format(Localizer.Localize("Cannot convert numeric values to string in the Parquet column being exported."),
					exportColumn.Name));
		}

		if (!exportColumn.IsOptional ||
		    exportColumn.MismatchBehavior == TypeMismatchHandling.Fail)
		{
			// Both checks must pass to continue: the column has to be optional and the behaviour
			// something other than Fail.
			throw new InvalidOperationException(
				String.Format(Localizer.Localize("Type mismatch between Telvotra and Parquet at row {0}, column {1}"),
					rowIndex, exportColumn.Name));
		}

		// Ignoring the type mismatch since such is the project setting. It'll end up as a null in the Parquet column.
	}
}
