/*
 * A 16 by 16 toolbar icon that adds four frames from the icon library to its ImageRotator base in
 * a fixed order, then sets a separate static image.
 */
namespace ActionViews
{
    using Morph;
    using Morph.CSContracts;

    internal sealed class ToolbarIcon : ImageRotator
    {
        public ToolbarIcon()
        {
            base.Width = 16;
            base.Height = 16;

            this.GetFrames().Add(IconLibrary.GetIcon(ProjectConstants.IconPathDataSet8));
            this.GetFrames().Add(IconLibrary.GetIcon(ProjectConstants.IconPathDataSetGrid));
            this.GetFrames().Add(IconLibrary.GetIcon(ProjectConstants.IconPathAssignOther));
            this.GetFrames().Add(IconLibrary.GetIcon(ProjectConstants.IconPathAssignOtherSub));

            this.SetStaticImage(IconLibrary.GetIcon(ProjectConstants.IconFillRefEnabled));
        }
    }
}
