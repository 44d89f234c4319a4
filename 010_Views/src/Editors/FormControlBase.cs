using System.Windows;
using System.Windows.Controls.Primitives;

namespace Editors
{
    /// <summary>
    /// A toggle button that opens a popup below itself; the popup's content is built once, by the
    /// subclass, through CreateContent (RadioSelectionControl, MultiSelectEditor).
    /// </summary>
    internal abstract class FormControlBase : ToggleButton
    {
        private readonly Popup _popup;

        protected FormControlBase()
        {
            _popup = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            // A popup closed by a click elsewhere releases the button.
            _popup.Closed += (sender, e) => IsChecked = false;
        }

        /// <summary>
        /// Builds the popup's content; called once, the first time the content is needed.
        /// </summary>
        protected abstract UIElement CreateContent();

        private void EnsureContent()
        {
            if (_popup.Child == null)
            {
                _popup.Child = CreateContent();
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            ShowPopup();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            _popup.IsOpen = false;
        }

        /// <summary>
        /// Opens the popup (building its content first if need be).
        /// </summary>
        protected void ShowPopup()
        {
            EnsureContent();
            _popup.IsOpen = true;
        }
    }
}
