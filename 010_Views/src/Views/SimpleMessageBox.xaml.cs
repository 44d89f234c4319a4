/*
 * Shows a short message in a small window placed next to a target element, and closes it when it
 * loses activation or Enter is pressed. ShowPopup creates it, stores target, placement and offsets
 * through private setters, then shows it non-modally. Window_Loaded converts the target's screen
 * position from device pixels to device-independent units with the owner's DPI scale and sets the
 * window position from it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Views
{
    /// <summary>
    /// A simple toast / tooltip like window to display a status message.
    /// </summary>
    internal sealed partial class TooltipPopup
    {
        /// <summary>
        /// Assigned by ShowPopup before Show; Window_Loaded still checks it for null.
        /// </summary>
        private FrameworkElement _boundElement = null!;

        /// <summary>
        /// How the tip window is aligned relative to the target element.
        /// </summary>
        private PopupPlacement _alignBoundElement;

        /// <summary>
        /// The offset in X relative to the target element.
        /// </summary>
        private double _offsetX;

        /// <summary>
        /// The offset in Y relative to the target element.
        /// </summary>
        private double _offsetY;

        public TooltipPopup()
        {
            InitializeComponent();

            Bubble.Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                Opacity = 0.12,
                ShadowDepth = 3,
                Direction = 345,
                RenderingBias = RenderingBias.Quality,
                BlurRadius = 10
            };

            // The 3-unit right and bottom margin matches ShadowDepth, leaving the shadow room
            // inside the window.
            Bubble.Margin = new Thickness(0, 0, 3, 3);
        }

        public FrameworkElement GetTarget()
        {
            return _boundElement;
        }

        private void SetTarget(FrameworkElement value)
        {
            _boundElement = value;
        }

        public PopupPlacement GetPlacement()
        {
            return _alignBoundElement;
        }

        private void SetPlacement(PopupPlacement value)
        {
            _alignBoundElement = value;
        }

        public double GetOffsetX()
        {
            return _offsetX;
        }

        private void SetOffsetX(double value)
        {
            _offsetX = value;
        }

        public double GetOffsetY()
        {
            return _offsetY;
        }

        private void SetOffsetY(double value)
        {
            _offsetY = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // PointToScreen throws for an element not connected to a presentation source, so
            // positioning is skipped in that case.
            if (GetTarget() != null && PresentationSource.FromVisual(GetTarget()) != null)
            {
                var position = GetTarget().PointToScreen(new Point(0, 0));
                // PointToScreen returns device pixels; dividing by the DPI scale gives units for
                // Left and Top, e.g. X 300 at 150% becomes 200.
                var dpi = VisualTreeHelper.GetDpi(Owner);

                if (GetPlacement() == PopupPlacement.Right)
                {
                    // Forces layout so ActualWidth is current before it is used.
                    UpdateLayout();
                    Pointer.Margin = new Thickness(ActualWidth - 30 - 25, 0, 0, 0);
                    // Right placement shifts the window left so the pointer sits near the target:
                    // width 300, target X 200, offset 0 gives Left -35, and the pointer margin 245
                    // puts it at screen X 210.
                    Left = position.X / dpi.DpiScaleX + GetOffsetX() - ActualWidth + 65;
                }
                else
                {
                    Left = position.X / dpi.DpiScaleX + GetOffsetX();
                }

                Top = position.Y / dpi.DpiScaleY + GetOffsetY();
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            // Deferred to ApplicationIdle so deactivation completes before the window hides; the
            // owner is reactivated when it is not already active so focus returns there.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Hide();

                // The comparison with true covers both a null owner and an inactive one.
                if (true != Owner?.IsActive)
                {
                    Owner?.Activate();
                    Owner?.Focus();
                }

                Close();
            }), DispatcherPriority.ApplicationIdle);

            base.OnDeactivated(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Close();
                // Marking the key handled keeps Enter from being processed further.
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        public static void ShowPopup(
            string message,
            Window parent,
            FrameworkElement boundElement,
            double offsetX,
            double offsetY,
            PopupPlacement alignBoundElement)
        {
            var tooltip = new TooltipPopup();

            tooltip.SetMessage(message);

            tooltip.Owner = parent;
            tooltip.SetPlacement(alignBoundElement);
            tooltip.SetTarget(boundElement);
            tooltip.ShowActivated = true;
            tooltip.SetOffsetX(offsetX);
            tooltip.SetOffsetY(offsetY);
            // Non-modal, so ShowPopup returns immediately.
            tooltip.Show();
        }

        private void SetMessage(string message)
        {
            MessageText.Text = message;
        }
    }
}
