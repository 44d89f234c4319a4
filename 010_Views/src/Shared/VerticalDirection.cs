/*
 * Two vertical directions, up and down, with fixed values 0 and 1.
 */
namespace Shared
{
	/// <summary>Internal.</summary>
	internal enum VerticalDirection
	{
		Up = 0,
		Down = 1
	}
}
