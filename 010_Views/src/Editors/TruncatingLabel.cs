/*
 * Shows one text inside a border and collapses the text whenever its measured width is not smaller
 * than the control's new width. The highlight flag switches the border background between two
 * resource brushes.
 */
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    // Beschriftung, die ausgeblendet wird, wenn sie nicht hineinpasst
    internal sealed partial class TruncatingLabel : UserControl
    {
        private bool highlighted;

        // Konstruktor
        public TruncatingLabel()
        {
            InitializeComponent();
            // Applies the non-highlighted brush in the constructor, so the border has a background
            // before anyone calls SetHighlighted.
            SetHighlighted(false);
            SizeChanged += OnSizeChanged;
        }

        // Größe prüfen
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: text 120 wide in a control resized to 100 is hidden, and at 150 it is
            // shown; equal widths also hide it.
            WpfUtil.SetVisibility(LabelText.ActualWidth < e.NewSize.Width, LabelText);
        }

        public string Text
        {
            get
            {
                return LabelText.Text;
            }
            set
            {
                LabelText.Text = value;
            }
        }

        public bool GetHighlighted()
        {
            return highlighted;
        }
        public void SetHighlighted(bool value)
        {
            highlighted = value;
            // FindResource throws when a key cannot be found, so both brush keys must resolve from
            // this control.
            BackgroundBorder.Background = (System.Windows.Media.Brush)FindResource(
                GetHighlighted() ? StringTable.ade(-272425449) : StringTable.ade(-272425357));
        }
    }
}
