namespace Morph.CSContracts.Actions
{
    public static partial class Resources
    {
        // Text made up from the name: the tree holds no text for it.
        public const string cantFindNextRequestForPreview = "Can't find the next request for the preview: the input dataset has no rows.";
    }
}
