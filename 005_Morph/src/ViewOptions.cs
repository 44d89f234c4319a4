/// <summary>
/// Carries three view flags, and Default shows no header but allows editing and deleting.
/// </summary>
internal struct ViewOptions
{
    public bool ShowHeader;

    public bool AllowEdit;

    public bool AllowDelete;

    public static ViewOptions Default = new ViewOptions(showHeader: false, allowEdit: true, allowDelete: true);

    public ViewOptions(bool showHeader, bool allowEdit, bool allowDelete)
    {
        this.ShowHeader = showHeader;
        this.AllowEdit = allowEdit;
        this.AllowDelete = allowDelete;
    }
}
