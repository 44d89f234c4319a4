using System.Windows.Media;

namespace Views;

/// <summary>
/// An alignment toggle whose Side decides which of two parsed icon geometries shows in the expanded
/// state and which in the collapsed state, then refreshes the displayed icon.
/// </summary>
internal sealed class IconAlignmentToggle : IconToggleBorder
{
    private SplitSide side;
    private Geometry leftIcon = Geometry.Parse(ResourceStrings.ResolveString(548576119));
    private Geometry rightIcon = Geometry.Parse(ResourceStrings.ResolveString(548576096));

    public IconAlignmentToggle()
    {
        // Field initializers have already parsed both geometries by this point, so setting Side
        // here assigns real icons from the start.
        Side = SplitSide.Left;
    }
    
    public SplitSide Side
    {
        get
        {
            return this.side;
        }
        set
        {
            this.side = value;
            // Any side other than Left gets the reversed pairing.
            if (this.side == SplitSide.Left)
            {
                this.ExpandedIcon = this.leftIcon;
                this.CollapsedIcon = this.rightIcon;
            }
            else
            {
                this.ExpandedIcon = this.rightIcon;
                this.CollapsedIcon = this.leftIcon;
            }
            this.UpdateIcon();
        }
    }
}
