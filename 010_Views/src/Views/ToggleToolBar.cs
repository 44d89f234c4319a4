/*
 * Gives a styled toolbar a right-panel toggle button taken from its template. The tooltip is kept
 * in a field and copied to that button whenever it is set and again when a template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{

    internal class ToggleToolBar : ToolBar
    {

        #region MEMBERS

        private object _tooltip;

        #endregion

        public ToggleToolBar()
        {
            Style = (Style) FindResource("MorphToolbarStyle");
        }

        public ToggleButton GetToggleButton()
        {
            // Applying the template first lets the part be found before the control is loaded. The
            // result is null if the template has no toggle button with that name.
            ApplyTemplate();
            return GetTemplateChild("PART_RightPanelButton") as ToggleButton;
        }

        #region PROPERTIES

        public object ToolTipContent
        {
            get => _tooltip;
            set
            {
                // Applying the template if needed, then copying the new content to the button.
                _tooltip = value;
                var rightPanelButton = GetToggleButton();
                if (rightPanelButton != null) rightPanelButton.ToolTip = value;
            }

        }

        #endregion

        #region OVERRIDES

        public override void OnApplyTemplate()
        {
            var rightPanelButton = GetToggleButton();
            // Reapplies the stored tooltip because a newly applied template creates a new button
            // without it.
            rightPanelButton.ToolTip = ToolTipContent;
        }

        #endregion

    }

}
