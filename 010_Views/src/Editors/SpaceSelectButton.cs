using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// The push button the Editors pages place under this name (the key/value editor's add button,
    /// dialog and toolbar buttons): they set its content, margin and command, hook its Click and
    /// enable it, all of which a Button does as it is.
    /// </summary>
    internal class SpaceSelectButton : Button
    {
    }
}
