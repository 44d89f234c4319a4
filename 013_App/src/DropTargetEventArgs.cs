/*
 * Carries the dropped file paths and the point where the drop happened. Both are fixed by the
 * constructor, since their setters are private.
 */
using System.Windows;

/// <summary>
/// Provides data for a drop event.
/// </summary>
public sealed class DropTargetEventArgs : System.EventArgs
{
  System.Windows.Point dropPoint;
  public System.Windows.Point DropPoint
  {
    get { return this.dropPoint; }
    private set { this.dropPoint = value; }
  }

  string[] files = System.Array.Empty<System.String>();
  public string[] Files
  {
    get { return this.files; }
    private set { this.files = value; }
  }

  public DropTargetEventArgs(string[] files, Point dropPoint)
  {
    this.Files = files;
    this.DropPoint = dropPoint;
  }
}
