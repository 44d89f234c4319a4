/*
 * A text box that edits a file path. It can open a path dialog from a clicked template part or the
 * F4 key, and it raises PathChanged on Return or after a dialog result. Before the dialog opens, a
 * relative path is resolved against the directory of the current-folder value. The base-folder
 * value is passed to the dialog as its filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Morph.CSContracts.Util;

namespace App.Dialogs
{

    internal sealed class PathTextBox : TextBox
    {
        /// <summary>
        /// Exposed as the base folder and passed as the first argument of
        /// DataConnectorUI.GetDialogPathFromFilter.
        /// </summary>
        private string filter = "";
        /// <summary>
        /// Exposed as the current folder. Commit resolves relative typed text against its directory
        /// part.
        /// </summary>
        private string myBasePath = string.Empty;

        public PathTextBox()
        {
            this.Template = (ControlTemplate)FindResource("EdTemplate");
        }

        public string GetBaseFolder()
        {
            return filter;
        }

        public void SetBaseFolder(string value)
        {
            filter = value;
        }

        public string GetCurrentFolder()
        {
            return myBasePath;
        }

        public void SetCurrentFolder(string value)
        {
            myBasePath = value;
        }


        /// <summary>
        /// Template parts are looked up by string-table names. Clicking the first part opens the
        /// dialog, and the second part is hidden.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Make the dialog button active
            Border border = (Border)GetTemplateChild(StringTable.Get(1113261908));
            if (border != null)
            {
                border.MouseLeftButtonUp += (object sender, MouseButtonEventArgs e) =>
                {
                    Commit();
                };
                border.ToolTip = "Click icon to launch file explorer";
            }

            Border dim = (Border)GetTemplateChild(StringTable.Get(1113261198));
            if (dim != null)
            {
                WpfUtil.SetVisibility(false, dim);
            }

            base.OnApplyTemplate();
        }


        /// <summary>
        /// base.OnKeyDown runs after the custom handling, so the TextBox still processes F4 and
        /// Return normally.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                Commit();
            }
            else if (e.Key == Key.Return)
            {
                OnPathChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Resolution happens only when the current folder is set, the text has valid characters,
        /// is not rooted, and neither value is a UNC path. The Uri collapses dot segments, so a
        /// current folder whose directory is C:\data\in plus ..\out becomes C:\data\out. Unescaping
        /// undoes percent-encoding such as %20, and slashes are turned back into backslashes. A
        /// null dialog result leaves the text unchanged and raises nothing. Any exception becomes
        /// an error message.
        /// </summary>
        public void Commit()
        {
            try
            {
                string newpath = GetTrimmedText();

                if (!string.IsNullOrEmpty(GetCurrentFolder()) && IsPathValid(newpath) && !Path.IsPathRooted(newpath) && !FileSystemUtil.PathIsUNC(newpath) && !FileSystemUtil.PathIsUNC(GetCurrentFolder()))
                {
                    if (!newpath.StartsWith(@"\\"))
                    {
                        Uri myUri = new Uri(Path.Combine(Path.GetDirectoryName(GetCurrentFolder()), newpath));
                        newpath = Uri.UnescapeDataString(myUri.AbsolutePath);
                        if (newpath != null)
                            newpath = newpath.Replace('/', '\\');
                    }
                }

                string result = DataConnectorUI.GetDialogPathFromFilter(GetBaseFolder(), true, newpath);
                if (result != null)
                {
                    SetText(result);
                    OnPathChanged(new EventArgs());
                }
            }
            catch (Exception exception)
            {
                MessageBoxService.ErrMsgBox("Can't select that path: " + exception.Message, this);
            }
        }


        /// <summary>
        /// ApplyTemplate comes first so that GetTemplateChild can find the parts even before the
        /// control has been loaded.
        /// </summary>
        public void HideBorders()
        {
            ApplyTemplate();

            Border borderDim = (Border)GetTemplateChild(StringTable.Get(1113261908));
            if (borderDim != null)
            {
                WpfUtil.SetVisibility(false, borderDim);
            }

            Border border = (Border)GetTemplateChild(StringTable.Get(1113261198));
            if (border != null)
            {
                WpfUtil.SetVisibility(false, border);
            }
        }


        public string GetTrimmedText()
        {
            return Text.Trim();
        }

        public void SetText(string value)
        {
            Text = value;
        }

        private bool IsPathValid(string path)
        {
            return path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }


        /// <summary>
        /// When not required, empty text passes, because it contains no invalid path characters.
        /// </summary>
        public bool ValidateInput(bool required, Action actFocus)
        {
            if (required && string.IsNullOrEmpty(GetTrimmedText()))
            {
                if (actFocus != null) actFocus();
                this.Focus();
                MessageBoxService.ErrMsgBox("You must specify a path.", this);
                return false;
            }

            if (!IsPathValid(GetTrimmedText()))
            {
                if (actFocus != null) actFocus();
                this.Focus();
                MessageBoxService.ErrMsgBox("That path is not valid", this);
                return false;
            }

            return true;
        }

        public event EventHandler PathChanged;

        protected void OnPathChanged(EventArgs e)
        {
            PathChanged?.Invoke(this, e);
        }
    }
}
