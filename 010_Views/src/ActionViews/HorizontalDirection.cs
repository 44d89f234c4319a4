/*
 * Left has value 0, so an unset HorizontalDirection reads as Left.
 */
namespace ActionViews
{
	internal enum HorizontalDirection
	{
		Left,
		Right
	}
}
