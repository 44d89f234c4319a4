/*
 * A modal dialog that picks either the current UI culture's ANSI code page or one specific
 * encoding from every encoding the runtime reports. SelectCodePage creates the dialog, seeds it
 * through SetCodePage, shows it, and on OK reads the choice back through GetCodePage. The radio
 * group index decides the result: index 0 means the culture's ANSI code page, and index 1 means
 * the grid's selected EncodingInfo. Selecting a grid row switches the group to index 1. Activating
 * a row accepts the dialog just like OK.
 */
namespace Views {
    using System;
    using System.Linq;
    
    internal sealed partial class CodePageValidator : LocalizedWindow {
        /// <summary>
        /// Holds the value last passed to SetCodePage and is read only there, to choose which
        /// branch runs.
        /// </summary>
        private System.Nullable<int> selectedCodePage;
        public CodePageValidator() {
            this.InitializeComponent();
            // The ANSI encoding of the current UI culture fills the first radio item's text. That
            // text acts as a format template taking the code page number and the display name.
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);
            modeRadioGroup.SetItemText(0, System.String.Format(modeRadioGroup.GetItemText(0), encoding.CodePage, encoding.EncodingName));
            encodingGrid.SetItemType(typeof(System.Text.EncodingInfo));
            encodingGrid.SearchColumn = "System.Text.CodePagesEncodingProvider+CodePageMapper+<>c";
            // Selecting a specific row implies the user wants that encoding, so the mode moves to
            // index 1.
            encodingGrid.SetSelectionChangedHandler(() => {
                if ((encodingGrid.GetSelectedItem() != null)) {
                    modeRadioGroup.SelectedIndex = 1;
                }
            });
            encodingGrid.SetRowActivatedHandler(new System.Action<int>(this.OnRowActivated));
            encodingGrid.AddColumn("System.Text.CodePagesEncodingProvider+CodePageMapper+<>c", "System.Text.CodePagesEncodingProvider+CodePageMapper+<>c", 100);
            encodingGrid.AddColumn("System.String[]", "System.String[]", 170);
            encodingGrid.AddColumn("Couldn\'t create instance of Win32 Encoding object for unmanaged tables of codepa" +
                    "ge \'{0}\' ({1})", "Couldn\'t create instance of Win32 Encoding object for unmanaged tables of codepage " +
                    "\'{0}\' ({1})", 360);
            // The items must be loaded before SetCodePage runs, because it searches these items
            // and falls back to the first one.
            encodingGrid.SetItems(System.Text.Encoding.GetEncodings());
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        /// <summary>
        /// Scrolling waits for Loaded because SetCodePage runs before the window is shown. Focus
        /// goes to the grid when a specific encoding is chosen, and otherwise to the selected radio
        /// item.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            if ((encodingGrid.GetSelectedItem() != null)) {
                encodingGrid.ScrollIntoView(encodingGrid.GetSelectedItem());
            }
            if ((modeRadioGroup.SelectedIndex != 0)) {
                encodingGrid.FocusGrid();
            }
            else {
                modeRadioGroup.FocusSelected();
            }
        }
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            this.Accept();
        }
        private void Accept() {
            this.DialogResult = new System.Nullable<bool>(true);
        }
        /// <summary>
        /// A null result stands for the culture's ANSI mode. Otherwise the result is the selected
        /// row's code page; for example, with the 1252 row selected, this returns 1252.
        /// </summary>
        public System.Nullable<int> GetCodePage() {
            if ((modeRadioGroup.SelectedIndex == 0)) {
                return default(System.Nullable<int>);
            }
            return new System.Nullable<int>(((System.Text.EncodingInfo)(encodingGrid.GetSelectedItem())).CodePage);
        }
        public void SetCodePage(System.Nullable<int> encoding) {
            this.selectedCodePage = encoding;
            if (this.selectedCodePage.HasValue) {
                this.modeRadioGroup.SelectedIndex = 1;
                // SingleOrDefault matches rows by code page, so an unknown value leaves the
                // selection empty.
                this.encodingGrid.SetSelectedItem(System.Linq.Enumerable.SingleOrDefault<System.Text.EncodingInfo>(System.Linq.Enumerable.Cast<System.Text.EncodingInfo>(this.encodingGrid.GetItems()), info => info.CodePage == encoding));
                this.encodingGrid.ScrollIntoView(encodingGrid.GetSelectedItem());
                return;
            }
            // Without a code page, the first row is preselected. The mode is set to 0 only
            // afterwards, because the selection-changed handler would otherwise leave it at 1.
            this.encodingGrid.SetSelectedItem(this.encodingGrid.GetItems()[0]);
            this.modeRadioGroup.SelectedIndex = 0;
        }
        private void OnRowActivated(int row) {
            this.Accept();
        }

        /// <summary>
        /// Launch window as a modal dialog and update given code page according to the user's
        /// choice.
        /// </summary>
        /// <param name="encoding">Code page to update (or to use)</param>
        /// <returns>true, if user clicked OK, otherwise false</returns>
        public static bool SelectCodePage(ref System.Nullable<int> encoding) {
            CodePageValidator dialog = new CodePageValidator();
            dialog.SetCodePage(encoding);
            CodePageValidator window = dialog;
            bool result = window.ShowDialog().Value;
            // The ref argument is overwritten only on OK; on cancel it keeps the caller's value.
            if (result) {
                encoding = window.GetCodePage();
            }
            return result;
        }
    }
}
