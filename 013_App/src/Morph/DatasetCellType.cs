/*
 * Five kinds a dataset cell can hold, including Error and Empty.
 */
namespace Morph;

internal enum DatasetCellType {
	Text = 0,
	Number = 1,
	Boolean = 2,
	Error = 3,
	Empty = 4
}
