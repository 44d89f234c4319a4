/*
 * A 24-by-24 image button with a localized tooltip, whose image is an animated image of 16 by 16
 * with a default frame, four added frames and a 250 millisecond interval. CreateImage builds and
 * stores that image, and StartAnimation and StopAnimation forward to it.
 */
using System.Windows.Controls;
using Morph.CSContracts.Localization;

internal sealed class AnimatedImageButton : Morph.Controls.ImageButton
{
    // Fields

    private Views.AnimatedImage redoMorpher;

    // Constructors

    public AnimatedImageButton()
    {
        Width = 24;
        Height = 24;
        ToolTip = Localizer.Localize(ResourceStrings.ResolveString(548420184));
    }

    // Overriden methods

    protected override Image CreateImage()
    {
        // The field is assigned only here, so StartAnimation and StopAnimation need CreateImage to
        // have run first or they dereference null.
        redoMorpher = new Views.AnimatedImage()
        {
            Width = 16,
            Height = 16,
            IntervalMilliseconds = 250,
        };

        redoMorpher.SetDefaultFrame(ResourceLoader.GetImage(ResourceStrings.ResolveString(548421045)));

        redoMorpher.GetFrames().Add(ResourceLoader.GetImage(ResourceStrings.ResolveString(548421030)));
        redoMorpher.GetFrames().Add(ResourceLoader.GetImage(ResourceStrings.ResolveString(548420949)));
        redoMorpher.GetFrames().Add(ResourceLoader.GetImage(ResourceStrings.ResolveString(548420932)));
        redoMorpher.GetFrames().Add(ResourceLoader.GetImage(ResourceStrings.ResolveString(548420979)));

        return redoMorpher;
    }

    // Instance methods

    public void StartAnimation() => redoMorpher.StartAnimation();

    public void StopAnimation() => redoMorpher.StopAnimation();
}
