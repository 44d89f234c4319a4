/*
 * Kind of mouse operation: None (zero, the default), Move or Resize.
 */
using System.Windows;

enum MouseOperation
{
	None,
	Move,
	Resize,
}
