/*
 * Shows a menu entry whose visuals live in a PopupContent child. When its Tag is an ActionBase
 * with a non-null Table, it also opens one shared popup for that action after the pointer rests on
 * the entry. Mouse enter starts a 250 ms delay tied to a CancellationTokenSource. Mouse leave, or
 * a left or right button press, cancels that delay and closes the popup. Every instance reads and
 * writes the same static popup through GetPopup and SetPopup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Actions;

namespace App
{
    internal sealed class ActionMenuItem : ToggleControlBase
    {
        /// <summary>
        /// Holds the real content. Image, Text, Level, the offsets, icon, border, pin and
        /// visibility members all forward to it.
        /// </summary>
        private PopupContent _view;
        /// <summary>
        /// Cancels the pending hover delay. It is replaced on every qualifying mouse enter, so only
        /// the most recent delay can be cancelled.
        /// </summary>
        private CancellationTokenSource _source;
        public ActionMenuItem()
        {
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            _view = new PopupContent();
            Content = _view;
            // FindResource throws if either resource key cannot be found, so both keys must be
            // reachable when an instance is built.
            Template = (ControlTemplate)FindResource("MenuItemGenericTemplate");
            FocusVisualStyle = (Style)FindResource("NoFocusVisual");
        }

        /// <summary>
        /// Static, so one popup serves every ActionMenuItem, and PlacementMode.Mouse places it at
        /// the pointer. Replacing it through SetPopup affects all items, and the setter does not
        /// close a popup that is already open.
        /// </summary>
        private static PopupHost _actionContextToolTip = new PopupHost { Placement = PlacementMode.Mouse };

        public ImageSource Image
        {
            get { return _view.Image; }
            set { _view.Image = value; }
        }

        public double GetOffsetX()
        {
            return _view.GetOffsetX();
        }

        public void SetOffsetX(double value)
        {
            _view.SetOffsetX(value);
        }

        public double GetOffsetY()
        {
            return _view.GetOffsetY();
        }

        public void SetOffsetY(double value)
        {
            _view.SetOffsetY(value);
        }

        public ImageSource GetIcon()
        {
            return _view.GetIcon();
        }

        public void SetIcon(ImageSource value)
        {
            _view.SetIcon(value);
        }

        public string Text
        {
            get { return _view.Text; }
            set { _view.Text = value; }
        }

        public int Level
        {
            get { return _view.GetLevel(); }
            set { _view.SetLevel(value); }
        }

        public bool GetShowBorder()
        {
            return _view.GetShowBorder();
        }

        public void SetShowBorder(bool value)
        {
            _view.SetShowBorder(value);
        }

        public bool GetIsPinned()
        {
            return _view.GetIsPinned();
        }

        public void SetIsPinned(bool value)
        {
            _view.SetIsPinned(value);
        }

        public bool GetIsVisible()
        {
            return _view.GetIsVisible();
        }

        public void SetIsVisible(bool value)
        {
            _view.SetIsVisible(value);
        }

        public override string ToString()
        {
            // Returns the Tag's text when a Tag is set, so an item tagged with an action reports
            // that action's string instead of the base text.
            if (Tag != null)
            {
                return Tag.ToString();
            }
            else
            {
                return base.ToString();
            }
        }

        public static PopupHost GetPopup()
        {
            return _actionContextToolTip;
        }

        public static void SetPopup(PopupHost value)
        {
            _actionContextToolTip = value;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Cancelling here stops a hover delay that is still running, so the popup cannot
            // appear after the click; a popup that is already open is closed as well.
            if (Tag is ActionBase)
            {
                _source?.Cancel();

                if (GetPopup().IsOpen)
                {
                    GetPopup().IsOpen = false;
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (Tag is ActionBase)
            {
                _source?.Cancel();

                if (GetPopup().IsOpen)
                {
                    GetPopup().IsOpen = false;
                }
            }

            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override async void OnMouseEnter(MouseEventArgs e)
        {
            // Items without an ActionBase tag, or whose action has a null Table, get no popup and
            // go straight to the base handler.
            if (Tag is ActionBase action && action.Table != null)
            {
                _source = new CancellationTokenSource();

                try
                {
                    // If cancelled first, the delay throws OperationCanceledException, which is
                    // swallowed; the extra check covers cancellation that lands just as the delay
                    // completes. For qualifying items, base.OnMouseEnter runs only after this wait
                    // ends, either about 250 ms later or at cancellation.
                    await Task.Delay(250, _source.Token);
                    if (!_source.Token.IsCancellationRequested)
                    {
                        GetPopup().SetAction(action);
                        GetPopup().IsOpen = true;
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (Tag is ActionBase)
            {
                _source?.Cancel();
                // Closed even if another item opened it, because the popup is shared.
                GetPopup().IsOpen = false;
            }

            base.OnMouseLeave(e);
        }
    }
}
