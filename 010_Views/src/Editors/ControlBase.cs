using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Base of the controls that build their content in code and take their look from a template
    /// resource (ImageLabel, ActionTile): a content control that adds nothing of its own.
    /// </summary>
    internal class ControlBase : ContentControl
    {
    }
}
