namespace Morph.FSContracts;

using Morph.DataServices;

public static partial class TypeDetector
{
	/// <summary>
	/// The column type detection with the default sample: 20 cells (the sample SuggestNumberFormat
	/// takes), of which 80% must agree on a type; otherwise Mixed.
	/// </summary>
	public static ColumnType SuggestColumnType(Field field) => suggestColumnTypeWithConfig(20, 0.8, field);
}
