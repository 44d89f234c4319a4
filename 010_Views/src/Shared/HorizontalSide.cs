/*
 * Two horizontal sides, left and right, with fixed values 0 and 1.
 */
namespace Shared
{
	/// <summary>Internal.</summary>
	internal enum HorizontalSide
	{
		Left = 0,
		Right = 1
	}
}
