/*
 * Side of a split: Left (zero, the default) or Right.
 */
namespace Views
{
	enum SplitSide
	{
		Left,
		Right
	}
}
