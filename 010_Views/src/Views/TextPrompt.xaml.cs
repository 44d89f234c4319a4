/*
 * Runs a text prompt that reports its text box contents through QueryRequested when OK is clicked
 * or Enter is pressed. Cancel also reports, but only after clearing the box. The search and reset
 * buttons are enabled only while the text is non-empty, and that state is refreshed on every text
 * change and after each reset.
 */
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views {
    internal sealed partial class TextPrompt {
        public event StringEventHandler QueryRequested;
        public TextPrompt( ) {
            InitializeComponent();
            searchBox.SetPlaceholder( ResourceStrings.ResolveString( 548659040 ) );
        }
        void ButtonOk_Click(object sender, RoutedEventArgs e) => RaiseQueryRequested( GetQuery() );
        /// <summary>
        /// Clearing happens before raising, so listeners receive an empty query on cancel.
        /// </summary>
        void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            ResetSearch();
            RaiseQueryRequested( GetQuery() );
        }
        void TxtBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) => OkCancelButtonsEnable( );
        /// <summary>
        /// Only Enter sends the query, and marking the key handled stops it from being processed
        /// further.
        /// </summary>
        void TxtBox_KeyDown(object sender,KeyEventArgs e) {
            if( e.Key != Key.Enter ) {
                return;
            }
            RaiseQueryRequested( GetQuery() );
            e.Handled = true;
        }
        void OkCancelButtonsEnable( )
            => WpfUtil.EnableControls( !string.IsNullOrEmpty( GetQuery() ),searchButton,resetButton );
        /// <summary>
        /// Clearing leaves the box empty, so the following call disables both buttons.
        /// </summary>
        public void ResetSearch( ) {
            searchBox.Clear();
            OkCancelButtonsEnable( );
        }
        public string GetQuery( ) => searchBox.Text;
        public void SetQuery(string aText) => searchBox.Text = aText;
        public void FocusInput( ) => searchBox.Focus( );
        /// <summary>
        /// If nothing is subscribed, the null-conditional call raises nothing.
        /// </summary>
        void RaiseQueryRequested(string aText) => QueryRequested?.Invoke( this, new StringEventArgs( aText ) );
    }
}
