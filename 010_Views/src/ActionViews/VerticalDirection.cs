/*
 * Up has value 0, so an unset VerticalDirection reads as Up.
 */
namespace ActionViews
{
	internal enum VerticalDirection
	{
		Up,
		Down
	}
}
