namespace Morph.Actions.Ntfy;

/// <summary>
/// The texts the ntfy button dialog reads as Labels.&lt;name&gt; (its title, the message when no action is chosen and
/// the required-field prompt): each is the language text of its name, read through the desktop's language
/// resources (Res), where an unknown name gives the name.
/// </summary>
internal static class Labels
{
    public static string AddEditButtonDialog_AddEditButton_Title => Res.Get(nameof(AddEditButtonDialog_AddEditButton_Title));

    public static string AddEditButtonDialog_ButtonType_cannot_be_None => Res.Get(nameof(AddEditButtonDialog_ButtonType_cannot_be_None));

    internal static class Constants
    {
        public static string RequiredEllipsis => Res.Get(nameof(RequiredEllipsis));
    }
}
