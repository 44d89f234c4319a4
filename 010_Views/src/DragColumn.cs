/*
 * What a draggable column exposes: image, name, type, expression text and missing flag.
 */
using System.Windows;

public interface DragColumn
{
	System.Windows.Media.ImageSource Image { get; }
	string Name { get; }
	bool IsExpression { get; }
	Morph.CSContracts.DbColumnType GetColumnType();
	bool IsMissing { get; }
	string GetTypeName();
	string Expression { get; }
}
