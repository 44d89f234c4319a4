/*
 * Lets the user attach one file and holds its name, content and upload date. Browse reads the
 * chosen file's bytes and stores its name, today's date and the content. The clear button resets
 * all three, and LoadAttachment fills them from saved values without raising any event. After each
 * of these, UpdateControls shows either the clear button or the browse label, and shows the upload
 * date only when one is set. Callers read the result through GetFileName, GetContent and
 * GetUploadDate, and can check it with Validate.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileAttachmentControl.xaml
    /// </summary>
    internal sealed partial class FileAttachmentControl : UserControl
    {
        #region Private Fields
        /// <summary>
        /// Filter handed to the open-file dialog; it starts as a localized resource string and can
        /// be replaced through FileFilter before browsing.
        /// </summary>
        string m_fileFilter = ResourceStrings.ResolveString(548575952);
        string m_defaultExtension;
        byte[] m_content;
        DateTime? m_uploadDate;
        #endregion

        #region Events
        /// <summary>
        /// Raised only from Browse, with the bytes just read; LoadAttachment and the clear button
        /// do not raise it.
        /// </summary>
        public event ObjectEventHandler<byte[]> ContentChanged;
        public event EventHandler Cleared;
        #endregion

        public FileAttachmentControl()
        {
            InitializeComponent();
        }

        #region Public Props
        public string FileFilter
        {
            get { return m_fileFilter; }
            set { m_fileFilter = value; }
        }

        public string DefaultExtension
        {
            get { return m_defaultExtension; }
            set { m_defaultExtension = value; }
        }

        public GridLength TitleColumnWidth
        {
            get { return TitleColumn.Width; }
            set { TitleColumn.Width = value; }
        }
        #endregion

        #region Public Methods
        public void SetPath(string path)
        {
            FileNameTextBox.SetPlaceholder(path);
        }

        /// <summary>
        /// Sets the state directly and raises neither ContentChanged nor Cleared, so it suits
        /// loading an attachment that is already stored.
        /// </summary>
        public void LoadAttachment(string fileName, DateTime? uploadDate, byte[] content)
        {
            SetFileName(fileName);
            SetUploadDate(uploadDate);
            SetContent(content);
            UpdateControls();
        }

        /// <summary>
        /// Only the file name is checked, not the content or date. An empty name calls onInvalid
        /// (if given) first, then focuses the browse label, shows a localized error and returns
        /// false.
        /// </summary>
        public bool Validate(Action onInvalid)
        {
            if (string.IsNullOrEmpty(GetFileName()))
            {
                onInvalid?.Invoke();
                BrowseLabel.Focus();
                MessageDialogs.ShowError(Localizer.Localize(this, ResourceStrings.ResolveString(548479387)), this);
                return false;
            }
            return true;
        }

        public string GetFileName()
        {
            return FileNameTextBox.Text;
        }

        public byte[] GetContent()
        {
            return m_content;
        }

        public DateTime? GetUploadDate()
        {
            return m_uploadDate;
        }
        #endregion

        #region Private Methods
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            SetFileName(string.Empty);
            SetContent(null);
            SetUploadDate(null);
            UpdateControls();
            // Raised last, so handlers already see the name, content and date cleared.
            RaiseCleared();
        }

        private void BrowseLabel_Click(object sender, RoutedEventArgs e)
        {
            Browse();
        }

        private void UpdateControls()
        {
            // The clear button and browse label are complementary: with a file name only the clear
            // button shows, without one only the browse label, so a file is replaced only after
            // clearing.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(GetFileName()), ClearButton);
            WpfUtil.SetVisibility(string.IsNullOrEmpty(GetFileName()), BrowseLabel);
            WpfUtil.SetVisibility(GetUploadDate().HasValue, UploadDateText);
        }

        private void Browse()
        {
            try
            {
                string path = FileDialogService.ShowOpenFile(Localizer.Localize(this, ResourceStrings.ResolveString(548479416)), DefaultExtension, FileFilter, null, true, Window.GetWindow(this));
                // A null or empty path means the dialog was dismissed, and nothing is changed.
                if (!string.IsNullOrEmpty(path))
                {
                    byte[] content = File.ReadAllBytes(path);
                    // Handlers run before the new name, date and content are stored, so GetContent
                    // inside a handler still returns the previous bytes.
                    RaiseContentChanged(content);
                    SetFileName(Path.GetFileName(path));
                    // DateTime.Now.Date keeps today's local date with the time set to midnight.
                    SetUploadDate(DateTime.Now.Date);
                    SetContent(content);
                }
            }
            catch (Exception ex)
            {
                // A failed read lands here. The fields are set only after ReadAllBytes succeeds,
                // so the earlier attachment stays in place.
                ExceptionDialog.ShowException(ex, ResourceStrings.ResolveString(548479327), Window.GetWindow(this));
            }
            finally
            {
                // Runs after success, cancel or failure, so the visible controls always match the
                // stored name and date.
                UpdateControls();
            }
        }

        private void SetFileName(string value)
        {
            FileNameTextBox.Text = value;
        }

        private void SetContent(byte[] value)
        {
            m_content = value;
        }

        private void SetUploadDate(DateTime? value)
        {
            m_uploadDate = value;
            // A date fills the localized template with its short-date form; null empties the text.
            if (m_uploadDate.HasValue)
            {
                UploadDateText.Text = string.Format(Localizer.Localize(this, ResourceStrings.ResolveString(548479359)), m_uploadDate.Value.ToShortDateString());
                return;
            }
            UploadDateText.Text = string.Empty;
        }
        #endregion

        #region Protected Methods
        private void RaiseContentChanged(byte[] content)
        {
            ContentChanged?.Invoke(this, new ObjectEventArgs<byte[]>(content));
        }

        private void RaiseCleared()
        {
            Cleared?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
