using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// A dialog that lets the user pick a text encoding.
    /// </summary>
    internal sealed partial class EncodingPickerWindow : DialogWindowBase
    {
        /// <summary>
        /// The code page the dialog was set to.
        /// Null when Default is selected.
        /// </summary>
        private int? selectedCodePage;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncodingPickerWindow"/> class.
        /// </summary>
        public EncodingPickerWindow()
        {
            this.InitializeComponent();

            // Set the label of the default option to the current ANSI code page
            var ansiEncoding = Encoding.GetEncoding(System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);
            // Option 0's text is a format string; its {0} and {1} take the code page number and
            // name of the UI culture's ANSI encoding.
            this.encodingChoice.xkw(0, string.Format(this.encodingChoice.xkv(0), ansiEncoding.CodePage, ansiEncoding.EncodingName));
            // Tell the list the type of object it will contain
            this.encodingList.ofe(typeof(EncodingInfo));
            this.encodingList.dje_zPSU86SDB5BW5ZZ2_ejd = "EncodingItemTemplate";
            this.encodingList.oid(OnListActivated);
            this.encodingList.ohz(OnItemActivated);
            // CodePage is bound twice, under two headers, so the number appears in two columns.
            this.encodingList.oii("DisplayName", "DisplayName", 100);
            this.encodingList.oii("CodePage", "CodePage", 170);
            this.encodingList.oii("CodePage", "WindowsCodePage", 360);
            // The list holds every encoding the runtime reports, so items are EncodingInfo and the
            // casts below rely on that.
            this.encodingList.ofk(Encoding.GetEncodings());
            this.Loaded += this.OnLoaded;
        }
        
        /// <summary>
        /// Handles the Loaded event of the window.
        /// Sets the controls to the required states.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.encodingList.ofy() != null)
            {
                // Scrolls the current item into view once layout exists; before Loaded the list
                // has no size to scroll in.
                this.encodingList.oij(this.encodingList.ofy(), false);
            }

            // Focus goes to the choice control when Default is picked, otherwise to the list.
            if (this.GetSelectedCodePage().HasValue == false)
            {
                this.encodingChoice.xlc();
            }
            else
            {
                this.encodingList.oiq();
            }
        }

        /// <summary>
        /// Called when the user accepts a changed value.
        /// </summary>
        private void Accept()
        {
            this.DialogResult = true;
        }

        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Accept();
        }

        #region Public Methods

        /// <summary>
        /// Gets the selected encoding code page.
        /// </summary>
        /// <returns>The code page, or null when Default is selected.</returns>
        public int? GetSelectedCodePage()
        {
            if (this.encodingChoice.SelectedIndex == 0)
            {
                return null;
            }

            // If no list item is selected while option 1 is chosen, the code page that was set
            // is returned.
            var selectedItem = this.encodingList.ofy() as EncodingInfo;
            return selectedItem != null ? selectedItem.CodePage : this.selectedCodePage;
        }

        /// <summary>
        /// Sets the encoding code page.
        /// </summary>
        /// <param name="codePage">The code page.</param>
        public void SetSelectedCodePage(int? codePage)
        {
            this.selectedCodePage = codePage;

            if (this.selectedCodePage.HasValue)
            {
                this.encodingChoice.SelectedIndex = 1;
                // SingleOrDefault yields null for a code page not in the list, leaving nothing
                // selected; a duplicate code page would throw.
                this.encodingList.ofz(this.encodingList.ofj().Cast<EncodingInfo>().SingleOrDefault((EncodingInfo e) => e.CodePage == codePage));
                this.encodingList.oij(this.encodingList.ofy(), false);
            }
            else
            {
                // With Default chosen the first list item is still selected, so switching to
                // option 1 later has a value to read.
                this.encodingList.ofz(this.encodingList.ofj()[0]);
                this.encodingChoice.SelectedIndex = 0;
            }
        }

        private void OnListActivated()
        {
            if (this.encodingList.ofy() != null)
            {
                // Interacting with the list implies an explicit encoding, so the choice moves off
                // Default.
                this.encodingChoice.SelectedIndex = 1;
            }
        }

        private void OnItemActivated(int index)
        {
            this.Accept();
        }

        /// <summary>
        /// Edits the specified encoding.
        /// </summary>
        /// <param name="codePage">The code page.</param>
        public static bool ShowPicker(ref int? codePage)
        {
            var window = new EncodingPickerWindow();
            window.SetSelectedCodePage(codePage);
            
            // Cancel and closing give false; codePage is changed only when the dialog is accepted.
            var result = window.ShowDialog().Value;
            if (result)
            {
                codePage = window.GetSelectedCodePage();
            } 
            return result;
        }
        #endregion        
    }
}
