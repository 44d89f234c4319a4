using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A plain check box, as the check list panel and the unzip command page use it (content, checked state, tag).
    /// </summary>
    internal sealed class FolderCreateCheckBox : CheckBox
    {
    }
}
