/*
 * A text box for a file path whose template adds a browse part and a second border. Clicking the
 * browse part or pressing F4 opens a file dialog, and Return or a chosen file raises PathChanged.
 * Before the dialog opens, a relative path is resolved against the directory of the document path.
 * OnApplyTemplate caches both template parts, and the methods that change them call ApplyTemplate
 * first so the parts exist before the control is shown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;


namespace Views
{
    internal sealed class FilePathTextBox : System.Windows.Controls.TextBox
    {
        private System.Windows.Controls.Border browseButton;
        private System.Windows.Controls.Border secondaryBorder;
        private string rootDirectory = ResourceStrings.hzz(-1197711441);
        /// <summary>
        /// Empty means no document is known, so BrowseForFile passes the typed text to the dialog
        /// unresolved.
        /// </summary>
        private string documentPath = string.Empty;
        public event EventHandler? PathChanged;
        
        public FilePathTextBox()
        {
            // apply the FilePathTextBox template explicitly
            Template = (ControlTemplate)FindResource(ResourceStrings.hzz(-1197719273));
        }
        
        public string GetRootDirectory()
        {
            return rootDirectory;
        }
        
        public void SetRootDirectory(string value)
        {
            rootDirectory = value;
        }
        
        public string GetDocumentPath()
        {
            return documentPath;
        }
        
        public void SetDocumentPath(string value)
        {
            documentPath = value;
        }

        public override void OnApplyTemplate()
        {
            browseButton = (Border)GetTemplateChild(ResourceStrings.hzz(-1197719288));
            if (browseButton != null)
            {
                browseButton.MouseLeftButtonUp += this.OnBrowseButtonClick;
                browseButton.ToolTip = ResourceStrings.hzz(-1197711488);
            }

            secondaryBorder = (Border)GetTemplateChild(ResourceStrings.hzz(-1197719102));
            if (secondaryBorder != null)
                WpfUtil.SetVisibility(false, secondaryBorder);

            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 does nothing when read-only, while Return still raises PathChanged; the base
            // handler runs in every case.
            if (e.Key == Key.F4 && !IsReadOnly)
                BrowseForFile();
            else if (e.Key == Key.Return)
                OnPathChanged(EventArgs.Empty);

            base.OnKeyDown(e);
        }

        public void BrowseForFile()
        {
            try
            {
                // Resolution needs a document path and a text with no invalid characters that is
                // not rooted and does not start with a certain prefix, with neither path UNC.
                var text = GetTrimmedText();

                // make path absolute  
                if (!string.IsNullOrEmpty(GetDocumentPath()) && IsValidPath(text) && !Path.IsPathRooted(text)
                    && !FileSystemUtil.PathIsUNC(text) && !FileSystemUtil.PathIsUNC(GetDocumentPath())
                    && !text.StartsWith(ResourceStrings.hzz(-1197719333)))
                {
                    // Uri normalizes '..' segments: document C:\a\b\doc and text ..\data\f.csv
                    // combine to C:\a\b\..\data\f.csv, which becomes C:/a/data/f.csv. The next
                    // lines unescape it and restore backslashes. If the document path has no
                    // directory, GetDirectoryName returns null and the catch below handles the
                    // resulting exception.
                    var uri = new Uri(Path.Combine(Path.GetDirectoryName(GetDocumentPath())!, text));
                    text = Uri.UnescapeDataString(uri.AbsolutePath);
                    text = text.Replace('/', '\\');
                }

                var selected = FileDialogs.dvw(GetRootDirectory(), true, text);
                
                // A null result means the text stays as it is and no event is raised.
                if (selected != null)
                {
                    SetText(selected);
                    OnPathChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any failure while resolving or browsing is shown to the user with the exception
                // message appended; it is not rethrown.
                MessageDisplay.jdc(ResourceStrings.hzz(-1197616721) + ex.Message, this);
            }
        }

        public void HideAdornments()
        {
            ApplyTemplate();

            var border = (Border)GetTemplateChild(ResourceStrings.hzz(-1197719288));
            if (border != null)
                WpfUtil.SetVisibility(false, border);

            var textBlockB = (Border)GetTemplateChild(ResourceStrings.hzz(-1197719102));
            if (textBlockB != null)
                WpfUtil.SetVisibility(false, textBlockB!);
        }

        public string GetTrimmedText()
        {
            return Text.Trim();
        }

        public void SetText(string value)
        {
            Text = value;
        }

        private bool IsValidPath(string path)
        {
            return (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0);
        }
        
        public bool ValidatePath(bool required, Action? focusOnError)
        {
            // A blank path fails only when required; a blank path that is not required passes the
            // next check, since it holds no invalid characters.
            if (required && string.IsNullOrEmpty(GetTrimmedText()))
            {
                focusOnError?.Invoke();
                this.Focus();

                MessageDisplay.jdc(ResourceStrings.hzz(-1197711775), this);
                return false;
            }

            if (!IsValidPath(GetTrimmedText()))
            {
                focusOnError?.Invoke();
                this.Focus();

                MessageDisplay.jdc(ResourceStrings.hzz(-1197711805), this);
                return false;
            }

            return true;
        }

        public bool GetReadOnly()
        {
            return IsReadOnly;
        }

        public void ApplyReadOnly(bool readOnly)
        {
            IsReadOnly = readOnly;

            // If the template is not yet applied, ApplyTemplate runs OnApplyTemplate, which fills
            // browseButton and secondaryBorder before they are used.
            ApplyTemplate();

            if (browseButton != null)
                WpfUtil.SetVisibility(!readOnly, browseButton);
            if (secondaryBorder != null)
                WpfUtil.SetVisibility(!readOnly, secondaryBorder!);
        }

        public void SetBorderBackground(Brush brush)
        {
            ApplyTemplate();

            // If the named part is missing or is not a Border, nothing changes.
            if (GetTemplateChild(ResourceStrings.hzz(-1197716071)) is Border border)
                border.Background = brush;
        }

        protected void OnPathChanged(EventArgs e)
        {
            PathChanged?.Invoke(this, e);
        }

        private void OnBrowseButtonClick(object sender, MouseButtonEventArgs e)
        {
            BrowseForFile();
        }
    }
}
