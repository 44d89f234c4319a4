using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Util;

namespace Morph.Controls
{
    /// <summary>
    /// A label control composed on <see cref="Hyperlink"/>.
    /// </summary>
    internal class HyperlinkLabel : TextBlock
    {
        /// <summary>
        /// Clicks and keys are taken from the inner Hyperlink and re-raised with this label as
        /// sender.
        /// </summary>
        private Hyperlink _hyperlink;
        private Run _run;

        /// <summary>
        /// When the user moves the mouse this distance and the mouse is down, we raise the
        /// <see cref="BigMouseMove"/> event.
        /// </summary>
        public const int BigMouseMoveDelta = 20;

        /// <summary>
        /// Holds the left-button press point; cleared on release or once a big move has fired, so
        /// one press raises BigMouseMove at most once.
        /// </summary>
        private Point? _ptStartMove;                   // When not null, we hold the Down-state point for event

        /// <summary>
        /// Initialise a new instance of the <see cref="HyperlinkLabel"/> class.
        /// </summary>
        public HyperlinkLabel()
        {
            // Zero padding keeps the link text aligned with neighbouring plain text.
            Padding = new Thickness(0);

            _hyperlink = new Hyperlink();
            _hyperlink.Click += (sender, e) => { OnClick(e); };
            // Key handling runs through OnKeyDown so Space acts as a click before other keys are
            // forwarded.
            _hyperlink.KeyDown += (sender, e) => { OnKeyDown(e); };
            _hyperlink.PreviewMouseDown += hyperlink_PreviewMouseDown;
            _hyperlink.PreviewMouseUp += hyperlink_PreviewMouseUp;
            _hyperlink.PreviewMouseMove += hyperlink_PreviewMouseMove;

            // Add a Run to the hyperlink...
            _run = new Run("HyperlinkLabel");
            // The placeholder text shows until LinkText or SetLinkText replaces it.
            _hyperlink.Inlines.Add(_run);
            // Add the hyperlink to the text block inlines...
            this.Inlines.Add(_hyperlink);
        }

        /// <summary>
        /// Set focus on the inner hyperlink.
        /// </summary>
        public new void Focus()
        {
            // Hides the TextBlock Focus, because keyboard input must land on the hyperlink to
            // reach its Click and KeyDown.
            _hyperlink.Focus();
        }

        /// <summary>
        /// Get or set the link style.
        /// </summary>
        public Style LinkStyle
        {
            get
            {
                return _hyperlink.Style;
            }

            set
            {
                _hyperlink.Style = value;
            }
        }

        /// <summary>
        /// PreviewMouseDown event for the Hyperlink.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event detail.</param>
        void hyperlink_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Measured relative to the hyperlink, while the move handler measures relative to
                // this label; the two origins differ by the hyperlink's offset inside the text
                // block.
                _ptStartMove = e.GetPosition(_hyperlink);
            }
        }

        /// <summary>
        /// PreviewMouseUp event for the Hyperlink.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event detail.</param>
        void hyperlink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button release ends the gesture, even one with no matching recorded press.
            _ptStartMove = null;
        }

        /// <summary>
        /// PreviewMouseMove event for the Hyperlink.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event detail.</param>
        void hyperlink_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The stored point also guards against a press that began outside the link.
            if (e.LeftButton == MouseButtonState.Pressed && _ptStartMove != null &&
                Morph.Util.ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta)
            )
            {
                // Cleared before raising so a handler that starts a drag loop cannot trigger the
                // event again.
                _ptStartMove = null;
                OnBigMouseMove(e);
            }
        }

        /// <summary>
        /// Raised when the user moves the mouse at a distance of more than <see cref="BigMouseMoveDelta" />, we can use this
        /// to mimic a drag event on a <see cref="HyperlinkLabel"/> even it doesn't support it natively.
        /// </summary>
        public event MouseEventHandler BigMouseMove;

        protected virtual void OnBigMouseMove(MouseEventArgs e)
        {
            BigMouseMove?.Invoke(this, e);
        }

        /// <summary>
        /// Identifies the <see cref="LinkText"/> dependency property.
        /// </summary>      
        public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register(
            "LinkText", typeof(string), typeof(HyperlinkLabel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLinkTextChanged)
        );

        /// <summary>
        /// Property changes, including bound two-way values, are pushed into the Run; a direct
        /// SetLinkText call does not update LinkText.
        /// </summary>
        private static void OnLinkTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((HyperlinkLabel)obj).SetLinkText((string)args.NewValue);
        }

        /// <summary>
        /// Gets or sets the value for the link text
        /// </summary>
        public string LinkText
        {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }

        /// <summary>
        /// Set value of link text.
        /// </summary>
        /// <param name="value">New text value.</param>
        public void SetLinkText(string value)
        {
            _run.Text = value;
        }

        /// <summary>
        /// Get value of link text.
        /// </summary>
        /// <returns>Text of link.</returns>
        public string GetLinkText()
        {
            return _run.Text;
        }

        /// <summary>
        /// Raised when the link is clicked.
        /// </summary>
        public event RoutedEventHandler Click;

        /// <summary>
        /// Raised when a key other than space is pressed on the link.
        /// </summary>
        public event KeyEventHandler KeyDown;

        /// <summary>
        /// Called when user clicks or presses space.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnClick(RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }

        /// <summary>
        /// Called when a key is down.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            // Space is consumed here and turned into Click, so KeyDown subscribers never see it.
            if (e.Key == Key.Space)
            {
                OnClick(e);
                e.Handled = true;
                return;
            }

            KeyDown?.Invoke(this, e);
        }
    }
}
