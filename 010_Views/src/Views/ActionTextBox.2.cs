namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Morph.CSContracts.Util;

    //<summary>
    //  A button trigger for a text box.
    //<summary>
    internal sealed class ActionTextBox : TextBox
    {
        //<summary>
        //  An event fired when the action has changed the text.
        //<summary>
        private EventHandler textTransformed;

        //<summary>
        //  The image for button.
        //<summary>
        private Image actionImage;

        //<summary>
        //  The action to perform.
        //<summary>
        private Func<string, string> action;

        //<summary>
        //  The text bounding box.
        //<summary>
        private Border actionBorder;

        //<summary>
        //  Called to apply the style to the text box.
        //<summary>
        public ActionTextBox()
        {
            // The style is resolved by a looked-up key and must be a Style resource.
            this.Style = (Style)this.FindResource(ResourceStrings.Lookup(1419666081));
        }

        //<summary>
        //  Called when a key is pressed.
        //<summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 triggers the same transform as clicking the button.
            if (e.Key == Key.F4)
            {
                this.ApplyTransform();
            }

            base.OnKeyDown(e);
        }

        //<summary>
        //  Called to set up the button's image, tool tip and action.
        //<summary>
        public void SetAction(ImageSource image, string toolTip, Func<string, string> transform)
        {
            // A fixed template replaces the current one, and it is applied at once so its named
            // parts can be fetched.
            this.Template = (ControlTemplate)this.FindResource(ResourceStrings.Lookup(1419645001));

            this.ApplyTemplate();

            this.actionBorder = (Border)this.GetTemplateChild(ResourceStrings.Lookup(1419659016));

            if (this.actionBorder != null)
            {
                // The transform is kept only when the border part exists, so ApplyTransform does
                // nothing without it.
                this.action = transform;

                // The click handler is attached once per border, so repeated calls run the
                // transform only once per click.
                this.actionBorder.MouseLeftButtonUp -= this.OnActionBorderMouseLeftButtonUp;
                this.actionBorder.MouseLeftButtonUp += this.OnActionBorderMouseLeftButtonUp;
            }

            this.actionImage = (Image)this.GetTemplateChild(ResourceStrings.Lookup(1419645035));

            if (this.actionImage != null)
            {
                this.actionImage.Source = image;

                this.actionImage.ToolTip = toolTip;
            }
        }

        //<summary>
        //  Called when the button is clicked.
        //<summary>
        private void OnActionBorderMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            this.ApplyTransform();
        }

        //<summary>
        //  Called to fire an action.
        //<summary>
        public void ApplyTransform()
        {
            // A disabled border blocks both the click and the F4 key.
            if (this.action != null && this.actionBorder != null && this.actionBorder.IsEnabled == true)
            {
                string result = this.action(this.Text);

                // A null result leaves the text unchanged and raises no event.
                if (result != null)
                {
                    this.Text = result;

                    this.OnTextTransformed(EventArgs.Empty);
                }
            }
        }

        //<summary>
        //  Called to say whether or not the button can have actions performed.
        //<summary>
        public void SetActionEnabled(bool enabled)
        {
            if (this.actionBorder != null)
            {
                if (this.actionImage != null)
                {
                    // The enabled state changes only when both the border and the image exist.
                    this.actionBorder.IsEnabled = enabled;

                    this.actionImage.Opacity = enabled ? 1.0 : 0.3;
                }
            }
        }

        //<summary>
        //  Called to add change listeners.
        //<summary>
        public void AddTransformedHandler(EventHandler handler)
        {
            EventHandler current = this.textTransformed;

            EventHandler previous;

            // A compare-and-swap loop retries until no other thread has replaced the handler list
            // between reading and writing it.
            do
            {
                previous = current;

                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);

                current = Interlocked.CompareExchange(ref this.textTransformed, combined, previous);
            } while (current != previous);
        }

        //<summary>
        //  Called to remove change listeners.
        //<summary>
        public void RemoveTransformedHandler(EventHandler handler)
        {
            EventHandler current = this.textTransformed;

            EventHandler previous;

            do
            {
                previous = current;

                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);

                current = Interlocked.CompareExchange(ref this.textTransformed, remaining, previous);
            } while (current != previous);
        }

        //<summary>
        //  Called to notify listeners that the text was transformed.
        //<summary>
        protected void OnTextTransformed(EventArgs e)
        {
            // The field is read once, so a handler removed concurrently cannot cause a null call.
            this.textTransformed?.Invoke(this, e);
        }
    }
}
