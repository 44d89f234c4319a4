/*
 * A filter text box whose template supplies a clear button, an outer border and an optional search
 * icon. The clear button empties the text and is enabled only while there is text. The border
 * brush and the icon's visibility are set through properties that reach into those template parts.
 * The constructor applies the template at once so the parts exist before any property setter runs.
 */
namespace Morph.Controls
{
    using Morph.CSContracts.Util;
    using Morph.Util;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    class FilterBox : TextBox
    {
        Border _border;
        Border _buttonBorder;
        bool _showFilterIcon = true;

        public FilterBox()
        {
            Style = (Style)FindResource("MorphFilterBoxStyle");
            // Applying the template here sets _border, so the CustomBorderBrush assignment on the
            // next line takes effect rather than being ignored.
            ApplyTemplate();
            CustomBorderBrush = (Brush)FindResource("NormalBorderBrush");
        }

        public override void OnApplyTemplate()
        {
            _buttonBorder = GetTemplateChild("PART_ButtonBorder") as Border;
            if (_buttonBorder != null)
            {
                // Clear empties Text, which raises TextChanged and so disables this button again.
                _buttonBorder.MouseLeftButtonUp += (sender, e) => { Clear(); };
            }

            _border = GetTemplateChild("PART_Border") as Border;

            // This covers text set before the template was applied.
            SetAvaliabilityOfControls();

            base.OnApplyTemplate();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            SetAvaliabilityOfControls();
            base.OnTextChanged(e);
        }

        void SetAvaliabilityOfControls()
        {
            if (_buttonBorder != null)
                _buttonBorder.IsEnabled = !string.IsNullOrEmpty(Text);
        }

        /// <summary>
        /// Only an empty string fails; text made only of whitespace counts as content.
        /// </summary>
        public bool ValidateRequired(string fieldName)
        {
            if (string.IsNullOrEmpty(Text))
            {
                Focus();
                MessageBoxHelper.ErrorMessageBox(fieldName + " is not specified.");
                return false;
            }
            return true;
        }

        public bool ShowFilterIcon
        {
            get
            {
                return _showFilterIcon;
            }
            set
            {
                _showFilterIcon = value;
                SetFilterIconVisibility();
            }
        }

        public Brush CustomBorderBrush
        {
            get
            {
                // Until the border part exists, the getter returns null and the setter does
                // nothing.
                return _border?.BorderBrush;
            }
            set
            {
                if (_border != null)
                    _border.BorderBrush = value;
            }
        }

        void SetFilterIconVisibility()
        {
            // ApplyTemplate lets the setter work even before the control is loaded.
            ApplyTemplate();
            var searchIconBorder = GetTemplateChild("PART_SearchIconBorder") as Border;
            if (searchIconBorder != null)
                WpfUtil.SetVisibility(_showFilterIcon, searchIconBorder);
        }

    }
}
