namespace Morph.FileManager
{
    /// <summary>
    /// The resource keys of the brushes a file manager location tile (Views.FileItemView) looks up with FindResource:
    /// the fill of its selection bar and its background, each in a selected and an unselected form. Each key is the
    /// member name.
    /// </summary>
    internal static class BrushKeys
    {
        public const string Fill = "Fill";
        public const string SelectedFill = "SelectedFill";
        public const string Background = "Background";
        public const string SelectedBackground = "SelectedBackground";
    }
}
