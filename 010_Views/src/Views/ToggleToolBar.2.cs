/*
 * A tool bar takes its style from resources and expects a named toggle button in its template, and
 * it copies a stored tool tip onto that button. The setter pushes the value at once when the part
 * can be found, and OnApplyTemplate pushes it again whenever a template is applied. This way a
 * value set early still reaches the button.
 */
#pragma warning disable

using System.Linq;
using System.Text;
using System.Xml.XPath;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.Win32;


namespace Views
{
    internal class ToggleToolBar : System.Windows.Controls.ToolBar     
    {
        /// <summary>
        /// Stored on the tool bar itself because the toggle button may not exist yet when the value
        /// is set.
        /// </summary>
        private object toolTipContent;

        public ToggleToolBar()
        {
            // Get the appropriate style from the resources
            this.Style = (Style)this.FindResource(ResourceStrings.GetString(-1197708780));
        }

        /// <summary>
        /// Forces template application first so the named part can be found. Returns null when the
        /// template has no such part or when the part is not a ToggleButton.
        /// </summary>
        public ToggleButton GetToggleButton()
        {
            this.ApplyTemplate();
            return this.GetTemplateChild(ResourceStrings.GetString(-1197708788)) as ToggleButton;
        }

        public object ToolTipContent
        {
            set
            { 
                this.toolTipContent = value;
                // Applying the template if needed, then copying the new content to the button.
                ToggleButton toggle = this.GetToggleButton();
                if (toggle != null)
                {
                    toggle.ToolTip = value;
                }
            }
            get
            {
                return this.toolTipContent;                
            }
        }

        public override void OnApplyTemplate()
        {
            ToggleButton toggle = this.GetToggleButton();
            toggle.ToolTip      = this.ToolTipContent;
        }
    }
}
