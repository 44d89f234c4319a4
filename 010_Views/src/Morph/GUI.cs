namespace Morph
{
    /// <summary>
    /// The desktop's texts read as Morph.GUI.&lt;name&gt; (the SharePoint delete-folder editor's browse button tool tip):
    /// each is the language text of its name, read through the desktop's language resources (Res), where an unknown
    /// name gives the name.
    /// </summary>
    internal static class GUI
    {
        public static string strRemoteFolderPathBrowseButtonToolTip => Res.Get(nameof(strRemoteFolderPathBrowseButtonToolTip));
    }
}
