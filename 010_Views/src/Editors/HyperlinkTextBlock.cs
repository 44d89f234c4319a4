/*
 * Renders a single Hyperlink inside a TextBlock, with the link text held in one Run, and setting
 * LinkText copies the new value into that Run. Clicking the link or pressing Space on it raises
 * Activated. Other keys go to the KeyPressed handlers, and a left-button drag that starts on the
 * link raises the DragStarted handlers. Each handler list is updated with a compare-and-swap loop
 * rather than a lock.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Editors
{
    internal sealed class HyperlinkTextBlock : TextBlock
    {
        /// <summary>
        /// Binds two-way by default, and the change callback pushes each new value into linkRun so
        /// the displayed text follows the property.
        /// </summary>
        public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register("LinkText", typeof(string), typeof(HyperlinkTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLinkTextChanged));

        private Hyperlink hyperlink;

        private Run linkRun;

        /// <summary>
        /// Set on a left-button press over the link and cleared on release or once a drag is
        /// raised, so one press yields at most one DragStarted.
        /// </summary>
        private Point? dragStart;

        private MouseEventHandler dragStartedHandler;

        private RoutedEventHandler activatedHandler;

        private KeyEventHandler keyPressedHandler;

        public HyperlinkTextBlock()
        {
            base.Padding = new Thickness(0.0);
            hyperlink = new Hyperlink();
            hyperlink.Click += HyperlinkClick;
            hyperlink.KeyDown += HyperlinkKeyDown;
            hyperlink.PreviewMouseDown += HyperlinkPreviewMouseDown;
            hyperlink.PreviewMouseUp += HyperlinkPreviewMouseUp;
            hyperlink.PreviewMouseMove += HyperlinkPreviewMouseMove;
            // The Run sits inside the Hyperlink, which is the only inline of this TextBlock.
            linkRun = new Run();
            hyperlink.Inlines.Add(linkRun);
            base.Inlines.Add(hyperlink);
        }

        public void FocusLink()
        {
            hyperlink.Focus();
        }

        public Style HyperlinkStyle
        {
            get { return hyperlink.Style; }
            set { hyperlink.Style = value; }
        }

        private void HyperlinkPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                dragStart = e.GetPosition(hyperlink);
            }
        }

        private void HyperlinkPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            dragStart = null;
        }

        private void HyperlinkPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Fires only while the left button is still down and a press position is recorded. It
            // also requires IsBigMouseMove to return true when given the start point, the current
            // point and 20.0 for both limits.
            if (e.LeftButton == MouseButtonState.Pressed && dragStart.HasValue && Morph.Util.ControlsUtil.IsBigMouseMove(dragStart.Value, e.GetPosition(this), 20.0, 20.0))
            {
                dragStart = null;
                OnDragStarted(e);
            }
        }

        /// <summary>
        /// Lock-free add: it combines the handler with the list last read and stores the result
        /// only if the field still holds that list. If another thread changed the list in between,
        /// CompareExchange returns the newer list and the loop retries with it.
        /// </summary>
        public void AddDragStartedHandler(MouseEventHandler e)
        {
            MouseEventHandler current = dragStartedHandler;
            MouseEventHandler previous;
            do
            {
                previous = current;
                MouseEventHandler combined = (MouseEventHandler)global::System.Delegate.Combine(previous, e);
                current = global::System.Threading.Interlocked.CompareExchange(ref dragStartedHandler, combined, previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Uses the same retry loop as AddDragStartedHandler. Removing a handler that is not in the
        /// list leaves the list as it was, and removing the last one leaves null.
        /// </summary>
        public void RemoveDragStartedHandler(MouseEventHandler e)
        {
            MouseEventHandler current = dragStartedHandler;
            MouseEventHandler previous;
            do
            {
                previous = current;
                MouseEventHandler remaining = (MouseEventHandler)global::System.Delegate.Remove(previous, e);
                current = global::System.Threading.Interlocked.CompareExchange(ref dragStartedHandler, remaining, previous);
            }
            while ((object)current != previous);
        }

        protected void OnDragStarted(MouseEventArgs e)
        {
            // Null when no handler is registered, in which case nothing is raised.
            dragStartedHandler?.Invoke(this, e);
        }

        private static void OnLinkTextChanged(DependencyObject e, DependencyPropertyChangedEventArgs s)
        {
            ((HyperlinkTextBlock)e).SetLinkText((string)s.NewValue);
        }

        public string LinkText
        {
            get
            {
                return (string)GetValue(LinkTextProperty);
            }
            set
            {
                SetValue(LinkTextProperty, value);
            }
        }

        /// <summary>
        /// Writes only the Run and not LinkText, so after a direct call GetLinkText and LinkText
        /// can differ.
        /// </summary>
        public void SetLinkText(string e)
        {
            linkRun.Text = e;
        }

        public string GetLinkText()
        {
            return linkRun.Text;
        }

        public event RoutedEventHandler Activated
        {
            // Uses the same compare-and-swap pattern as AddDragStartedHandler, here on the
            // Activated list.
            add
            {
                RoutedEventHandler routedEventHandler = activatedHandler;
                RoutedEventHandler routedEventHandler2;
                do
                {
                    routedEventHandler2 = routedEventHandler;
                    RoutedEventHandler value2 = (RoutedEventHandler)global::System.Delegate.Combine(routedEventHandler2, value);
                    routedEventHandler = global::System.Threading.Interlocked.CompareExchange(ref activatedHandler, value2, routedEventHandler2);
                }
                while ((object)routedEventHandler != routedEventHandler2);
            }
            remove
            {
                RoutedEventHandler routedEventHandler = activatedHandler;
                RoutedEventHandler routedEventHandler2;
                do
                {
                    routedEventHandler2 = routedEventHandler;
                    RoutedEventHandler value2 = (RoutedEventHandler)global::System.Delegate.Remove(routedEventHandler2, value);
                    routedEventHandler = global::System.Threading.Interlocked.CompareExchange(ref activatedHandler, value2, routedEventHandler2);
                }
                while ((object)routedEventHandler != routedEventHandler2);
            }
        }

        public void AddKeyPressedHandler(KeyEventHandler e)
        {
            KeyEventHandler current = keyPressedHandler;
            KeyEventHandler previous;
            do
            {
                previous = current;
                KeyEventHandler combined = (KeyEventHandler)global::System.Delegate.Combine(previous, e);
                current = global::System.Threading.Interlocked.CompareExchange(ref keyPressedHandler, combined, previous);
            }
            while ((object)current != previous);
        }

        public void RemoveKeyPressedHandler(KeyEventHandler e)
        {
            KeyEventHandler current = keyPressedHandler;
            KeyEventHandler previous;
            do
            {
                previous = current;
                KeyEventHandler remaining = (KeyEventHandler)global::System.Delegate.Remove(previous, e);
                current = global::System.Threading.Interlocked.CompareExchange(ref keyPressedHandler, remaining, previous);
            }
            while ((object)current != previous);
        }

        protected void OnActivated(RoutedEventArgs e)
        {
            activatedHandler?.Invoke(this, e);
        }

        protected void OnKeyPressed(KeyEventArgs e)
        {
            // Space counts as activation and is marked handled, so KeyPressed handlers never see
            // it. Every other key is forwarded without being marked handled.
            if (e.Key == Key.Space)
            {
                OnActivated(e);
                e.Handled = true;
            }
            else
            {
                keyPressedHandler?.Invoke(this, e);
            }
        }

        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            // Mouse clicks and Space presses both end up in OnActivated, so Activated subscribers
            // need only one handler.
            OnActivated(e);
        }

        private void HyperlinkKeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPressed(e);
        }
    }
}
