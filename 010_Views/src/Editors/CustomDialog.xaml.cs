using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for CustomDialog.xaml
    /// </summary>
    internal sealed partial class TextInputDialog : DialogWindowBase
    {
        public TextInputDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            // Width follows the content while height stays free, so the grip resizes vertically
            // without clipping the message.
            this.SizeToContent = SizeToContent.Width;
        }

        void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            this.FocusControl<Button>( "DialogButton" );
            // Runs on Loaded rather than in the constructor, since the window handle these calls
            // act on exists only once the window is shown.
            WpfUtil.RemoveWindowMaximizeButton( this );
            WpfUtil.RemoveWindowMinimizeButton( this );
        }

        void OnButtonClick( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult on a modal window also closes it.
            this.DialogResult = true;
        }

        /// <summary>
        /// Acquires the display text.
        /// </summary>
        /// 
        /// <returns></returns>
        public string GetPrimaryText()
        {
            return this.PrimaryInput.Text;
        }

        /// <summary>
        /// Sets the specified display text.
        /// </summary>
        /// 
        /// <param name="textmessage">
        /// Display to be sent on to the user.
        /// </param>
        public void SetPrimaryText( string textmessage )
        {
            this.PrimaryInput.Text = textmessage;
        }

        public string Value
        {
            get { return this.ValueInput.Text; }
            set { this.ValueInput.Text = value; }
        }

        public static bool ShowInputDialog( string text, out string value )
        {
            var d = new TextInputDialog();

            d.SetPrimaryText( text );
           
            var dialog = d;
            // ShowDialog blocks until the window closes. OK sets DialogResult to true; Cancel
            // (IsCancel) and closing the window leave it false, so Value never throws here.
            var result = dialog.ShowDialog().Value;

            // Returns 'true' if the user confirmed the input...
            if( result )
            {
                // Only a confirmed dialog hands back the typed text; a cancelled one yields
                // String.Empty, never null.
                value = dialog.Value;
                return result;
            }

            // User canceled input...
            value = String.Empty;
            return result;
        }
    }
}
