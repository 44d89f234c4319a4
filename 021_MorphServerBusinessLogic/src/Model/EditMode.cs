namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// Whether an edit form creates a new item or edits an existing one.
    /// </summary>
    public enum EditMode
    {
        Create,
        Edit
    }
}
