internal sealed class SearchResultItem {
    private System.Windows.Media.ImageSource image;
    private bool isFolder;
    private Morph.CSContracts.ComplexityLevel complexity;
    private string name = string.Empty;
    private string note = string.Empty;
    private string fullPath = string.Empty;
    private string location = string.Empty;
    public SearchResultItem(System.Windows.Media.ImageSource image, string name, string fullPath, bool isFolder) {
        Image = image;
        Name = name;
        FullPath = fullPath;
        SetIsFolder(isFolder);
    }
    private static readonly System.Windows.Media.Brush lowBrush;
    private static readonly System.Windows.Media.Brush mediumBrush;
    private static readonly System.Windows.Media.Brush highBrush;
    public System.Windows.Media.ImageSource Image {
        get {
            return image;
        }
        set {
            image = value;
        }
    }
    public string Name {
        get {
            return name;
        }
        set {
            name = value;
        }
    }
    public string Note {
        get {
            return note;
        }
        set {
            note = value;
        }
    }
    public string FullPath {
        get {
            return fullPath;
        }
        set {
            fullPath = value;
        }
    }
    public string Location {
        get {
            return location;
        }
        private set {
            location = value;
        }
    }
    public bool GetIsFolder() {
        return isFolder;
    }
    public void SetIsFolder(bool value) {
        isFolder = value;
    }
    public Morph.CSContracts.ComplexityLevel GetComplexity() {
        return complexity;
    }
    public void SetComplexity(Morph.CSContracts.ComplexityLevel value) {
        complexity = value;
    }
    /// <summary>
    /// The trailing separator is stripped before the directory is trimmed to fit the given width;
    /// with no full path the location is empty.
    /// </summary>
    public void UpdateLocation(double maxWidth, System.Windows.Media.FontFamily fontFamily, double fontSize, System.Windows.Media.Brush foreground) {
        if (!string.IsNullOrEmpty(FullPath)) {
            string directory = System.IO.Path.GetDirectoryName(FullPath);
            directory = Morph.CSContracts.Util.StringUtil.RemoveIfEndsWith(directory, ResourceStrings.ResolveString(548617599));
            Location = Morph.Wpf.Common.Utils.WpfUtil.GetTrimmedPath(directory, maxWidth, fontFamily, fontSize, foreground);
            return;
        }
        Location = string.Empty;
    }
    public string ComplexityStr {
        get {
            return Morph.CSContracts.Util.EnumUtil.GetEnumDescription(GetComplexity());
        }
    }
    /// <summary>
    /// Any level other than medium or high uses the low brush.
    /// </summary>
    public System.Windows.Media.Brush ComplexityBackground {
        get {
            switch (GetComplexity()) {
            case Morph.CSContracts.ComplexityLevel.Advanced:
                return GetMediumBrush();
            case Morph.CSContracts.ComplexityLevel.Expert:
                return GetHighBrush();
            default:
                return GetLowBrush();
            }
        }
    }
    public static System.Windows.Media.Brush GetLowBrush() {
        return lowBrush;
    }
    public static System.Windows.Media.Brush GetMediumBrush() {
        return mediumBrush;
    }
    public static System.Windows.Media.Brush GetHighBrush() {
        return highBrush;
    }
}
