/*
 * Runs a modal dialog for picking a text encoding: either the current UI culture's ANSI code page
 * (combo index 0) or one row from the list of every encoding the runtime reports (combo index 1).
 * ShowPicker builds the dialog, preselects the incoming value through SetSelectedCodePage, shows
 * it modally and, only on confirmation, writes back GetSelectedCodePage, where null stands for the
 * culture default. Selecting a row moves the combo to index 1, and activating a row or pressing
 * confirm closes the dialog with a true result.
 */
using System.Linq;

namespace Editors
{
    internal sealed partial class EncodingPickerDialog : DialogWindowBase
    {
        private int? preselectedCodePage;

        public EncodingPickerDialog()
        {
            InitializeComponent();

            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);
            // Combo item 0's own text is used as a format string and receives the code page number
            // and the display name of the culture's ANSI encoding.
            CodePageCombo.SetItemText(0, string.Format(CodePageCombo.GetItemText(0), encoding.CodePage, encoding.EncodingName));

            EncodingList.SetItemType(typeof(System.Text.EncodingInfo));
            EncodingList.KeyMemberPath = StringTable.Get(1647255217);

            // Choosing a row makes the list the active choice by switching the combo to its second
            // entry.
            EncodingList.SetSelectionChangedHandler(() => { if (EncodingList.GetSelectedItem() != null) { CodePageCombo.SelectedIndex = 1; } });
            EncodingList.SetRowActivatedHandler((int row) => Confirm());

            EncodingList.AddColumn(Localize(StringTable.Get(1647255217)), StringTable.Get(1647255217), 100);
            EncodingList.AddColumn(Localize(StringTable.Get(1647297203)), StringTable.Get(1647297203), 170);
            EncodingList.AddColumn(Localize(StringTable.Get(1647255234)), StringTable.Get(1647297886), 360);

            EncodingList.SetItemsSource(System.Text.Encoding.GetEncodings());

            // On load, the selected row is scrolled into view, and focus goes to the list when a
            // specific code page is chosen or to the combo otherwise.
            Loaded += (sender, e) =>
                {
                    if (EncodingList.GetSelectedItem() != null)
                    {
                        EncodingList.ShowItem(EncodingList.GetSelectedItem(), false);
                    }

                    if (GetSelectedCodePage().HasValue)
                        EncodingList.FocusSelectedItem();
                    else
                        CodePageCombo.FocusControl();
                };
        }

        private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Confirm();
        }

        private void Confirm()
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        public int? GetSelectedCodePage()
        {
            // Index 0 means the culture default, which is reported as null rather than as a
            // number.
            if (CodePageCombo.SelectedIndex == 0)
                return null;

            // If index 1 is chosen but no row is selected, the code page that was set is returned.
            var selectedItem = EncodingList.GetSelectedItem() as System.Text.EncodingInfo;
            return selectedItem != null ? selectedItem.CodePage : this.preselectedCodePage;
        }

        public void SetSelectedCodePage(int? codePage)
        {
            this.preselectedCodePage = codePage;

            if (this.preselectedCodePage.HasValue)
            {
                // SingleOrDefault yields null when no encoding has this code page, but
                // preselectedCodePage is kept so GetSelectedCodePage can still return it.
                EncodingList.SetSelectedItem(EncodingList.GetItems().Cast<System.Text.EncodingInfo>().SingleOrDefault(m => m.CodePage == preselectedCodePage));
                EncodingList.ShowItem(EncodingList.GetSelectedItem(), false);
                CodePageCombo.SelectedIndex = 1;
            }
            else
            {
                EncodingList.SetSelectedItem(EncodingList.GetItems()[0]);
                // The combo is set after the row so that index 0 stays even if the selection
                // handler moves it to 1.
                CodePageCombo.SelectedIndex = 0;
            }
        }

        public static bool ShowPicker(ref int? codePage)
        {
            var dialog = new EncodingPickerDialog();
            dialog.SetSelectedCodePage(codePage);
            var confirmed = dialog.ShowDialog().Value;

            // On cancel the caller's codePage is left unchanged.
            if (confirmed)
                codePage = dialog.GetSelectedCodePage();

            return confirmed;
        }
    }
}
