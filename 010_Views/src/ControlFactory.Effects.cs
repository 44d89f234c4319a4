#nullable enable

using System.Windows.Media.Effects;

/// <summary>
/// The shadow that lifts a box off its canvas: the hover popup's content, and the selected table and object boxes
/// of the workspace and the module diagram (under the names their callers give it).
/// </summary>
internal static partial class ControlFactory
{
    public static DropShadowEffect CreateDropShadowEffect(double shadowDepth, double opacity)
    {
        return new DropShadowEffect { ShadowDepth = shadowDepth, Opacity = opacity };
    }

    public static DropShadowEffect CreateSelectedEffect(double shadowDepth, double opacity) => CreateDropShadowEffect(shadowDepth, opacity);

    public static DropShadowEffect CreateBorderEffect(double shadowDepth, double opacity) => CreateDropShadowEffect(shadowDepth, opacity);

    /// <summary>
    /// The selected box's shadow as the table boxes have it (depth 2, fully opaque).
    /// </summary>
    public static DropShadowEffect CreateSelectedBorderEffect() => CreateDropShadowEffect(2, 1);
}
