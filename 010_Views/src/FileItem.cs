/*
 * Wraps an external file reference for display in a list. The constructor records the file name
 * and sets two flags, comparing the extension case-insensitively with two resolved extensions.
 * UpdateLocation derives the shown directory, trimmed to fit a pixel width in a given font. The
 * name and flags are computed once at construction, so a later SetSource does not refresh them.
 */
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

internal sealed class FileItem
{
    private ExternalFileReference? m_fileInfo;
    private bool m_isSupported;
    private bool m_isAproject;
    private string m_name = "";
    private string m_location = "";

    /// <summary>
    /// The constructor reads FullPath, which dereferences the source, so fi must be non-null here.
    /// </summary>
    public FileItem(ExternalFileReference? fi)
    {
        SetSource(fi);
        Name = FileSystemUtil.SafeGetFileName(FullPath);
        string ext = FileSystemUtil.SafeGetExtension(FullPath);
        SetPrimaryExtension(StringUtil.AreStringsEqualCaseInsensitive(ext, ResourceStrings.ResolveString(548664351)));
        SetSecondaryExtension(StringUtil.AreStringsEqualCaseInsensitive(ext, ResourceStrings.ResolveString(548609004)));
    }

    #region Properties

    public ExternalFileReference? GetSource()
    {
        return m_fileInfo;
    }

    public void SetSource(ExternalFileReference? fi)
    {
        m_fileInfo = fi;
    }

    public string FullPath
    {
        // Requires a source to be set; a null source fails here.
        get { return GetSource()!.GetPath(); }
    }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public string Location
    {
        get { return m_location; }
        private set { m_location = value; }
    }

    public ImageSource? Image
    {
        // Unlike FullPath, this tolerates a missing source and gives null.
        get { return GetSource()?.Image; }
    }

    public bool IsPrimaryExtension()
    {
        return m_isSupported;
    }

    private void SetPrimaryExtension(bool f)
    {
        m_isSupported = f;
    }

    public bool IsSecondaryExtension()
    {
        return m_isAproject;
    }

    private void SetSecondaryExtension(bool f)
    {
        m_isAproject = f;
    }
    #endregion
    #region Methods

    public void UpdateLocation(double maxWidthInPixels, FontFamily fontFamily, double fontSize, Brush? foreground)
    {
        if (!string.IsNullOrEmpty(FullPath))
        {
            string fullPath = FileSystemUtil.SafeGetDirectoryPath(FullPath);
            // A trailing resolved suffix is stripped from the directory before it is trimmed for
            // display.
            fullPath = StringUtil.RemoveIfEndsWith(fullPath, ResourceStrings.ResolveString(548617599));
            Location = WpfUtil.GetTrimmedPath(fullPath, maxWidthInPixels, fontFamily, fontSize, foreground);
        }
        else
        {
            // An empty path clears any earlier location rather than keeping it.
            Location = "";
        }
    }
    #endregion
}
