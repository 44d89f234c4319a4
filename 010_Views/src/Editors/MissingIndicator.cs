/*
 * Shows an error border with a localized tooltip about a missing source path when IsMissing is
 * true, and hides it otherwise. The border is found in the control's template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;

namespace Editors
{
    internal sealed class MissingIndicator : NameTextBox
    {        
        public MissingIndicator()
        {            
            Style = (Style)FindResource("ErrorIndicatorContentControlStyle");
            // Applying the template here fetches the border in OnApplyTemplate before the control
            // is loaded.
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            m_errorIndicatorBorder = GetTemplateChild("ErrorIndicator") as Border;
            if (m_errorIndicatorBorder != null)
            {
                m_errorIndicatorBorder.ToolTip = Localizer.Localize("A FileSystem inset path for the source data is missing.");
            }

            // Visibility is synced here so a value set before the template existed still takes
            // effect.
            applyIsMissing();

            base.OnApplyTemplate();
        }

        private void applyIsMissing()
        {
            if (m_errorIndicatorBorder != null)
            {
                WpfUtil.SetVisibility(IsMissing, m_errorIndicatorBorder);
            }
        }

        public bool IsMissing
        {
            get
            {
                return m_isMissing;
            }
            set
            {
                m_isMissing = value;
                // ApplyTemplate runs first so the border can be found before its visibility is
                // set.
                ApplyTemplate();
                applyIsMissing();
            }
        }

        private Border m_errorIndicatorBorder;
        private bool m_isMissing;
    }
}
