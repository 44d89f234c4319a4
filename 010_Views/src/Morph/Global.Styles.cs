namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// The resource keys of the shared brushes and styles that the Views controls look up with FindResource
        /// (IconToggleBorder). Each key is the member name without its Key suffix.
        /// </summary>
        internal static class Styles
        {
            public const string IconBrushKey = "IconBrush";
            public const string TransparentBrushKey = "TransparentBrush";
            public const string ThinDotFocusVisualStyleKey = "ThinDotFocusVisualStyle";
            public const string BorderLineHoverBrushKey = "BorderLineHoverBrush";
        }
    }
}
