/*
 * A toolbar whose overflow toggle button shows a configurable tooltip, stored in a field and
 * pushed to the button both when set and when the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Dialogs
{
  internal sealed class ToggleToolBar : ToolBar
  {
    private object toolTipContent;

    public System.Windows.Controls.Primitives.ToggleButton GetOverflowButton()
    {
      // Forcing the template lets the overflow part be found before the toolbar is shown; the
      // result is null if that part is missing or not a ToggleButton.
      this.ApplyTemplate();
      return this.GetTemplateChild("OverflowButton") as System.Windows.Controls.Primitives.ToggleButton;
    }

    public object ToolTipContent
    {
      get
      {
        return this.toolTipContent;
      }
      set
      {
        this.toolTipContent = value;
        // Applying the template if needed, then copying the new content to the overflow button.
        System.Windows.Controls.Primitives.ToggleButton overflowButton = this.GetOverflowButton();
        if (overflowButton != null)
        {
          overflowButton.ToolTip = value;
        }
      }
    }

    public override void OnApplyTemplate()
    {
      // A rebuilt template creates a new overflow button, so the stored tooltip is copied onto it
      // again.
      this.GetOverflowButton().ToolTip = this.ToolTipContent;
    }
  }
}
