/*
 * Sort direction: Up (zero, the default) or Down.
 */
namespace Views
{
	enum SortDirection
	{
		Up,
		Down
	}
}
