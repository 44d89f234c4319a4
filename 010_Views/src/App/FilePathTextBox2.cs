/*
 * A WPF text box for entering a file path, where a browse border from the template and the F4 key
 * both run ResolveFile, and Return raises Submitted. ResolveFile makes a relative entry absolute
 * against the folder of the current file path. It then passes the result with the resolver key to
 * FileDialogService.foy, and on a non-null result replaces the text and raises Submitted. Validate
 * checks the trimmed text before callers use it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace App
{
    internal sealed class FilePathTextBox2 : TextBox
    {
        private string resolverKey = ResourceStrings.auk(-1152323792);
        private string currentFilePath = string.Empty;

        public FilePathTextBox2()
        {
            // FindResource throws if the template key cannot be found in the resource lookup
            // chain.
            Template = (ControlTemplate)FindResource(ResourceStrings.auk(-1152324251));
        }

        public string GetResolverKey()
        {
            return resolverKey;
        }

        public void SetResolverKey(string e)
        {
            resolverKey = e;
        }

        public string GetCurrentFilePath()
        {
            return currentFilePath;
        }

        public void SetCurrentFilePath(string e)
        {
            currentFilePath = e;
        }

        public override void OnApplyTemplate()
        {
            // Both template parts are optional: a missing part, or one that is not a Border, is
            // skipped by the as-cast null checks.
            Border browseButton = GetTemplateChild(ResourceStrings.auk(-1152324226)) as Border;
            if (browseButton != null)
            {
                browseButton.MouseLeftButtonUp += OnBrowseButtonMouseLeftButtonUp;
                browseButton.ToolTip = ResourceStrings.auk(-1152323767);
            }
            Border hiddenBorder = GetTemplateChild(ResourceStrings.auk(-1152324184)) as Border;
            if (hiddenBorder != null)
            {
                WpfUtil.SetVisibility(false, new UIElement[] { hiddenBorder });
            }
            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                ResolveFile();
            }
            else if (e.Key == Key.Return)
            {
                OnSubmitted(EventArgs.Empty);
            }
            // The base handler still runs after either key's action.
            base.OnKeyDown(e);
        }

        public void ResolveFile()
        {
            try
            {
                string text = GetTrimmedText();
                // Rebasing happens only when a current file path is set and both paths are
                // non-UNC, and when the entry is relative, has valid characters and lacks the
                // given prefix. Example: current C:\a\b.txt with entry ..\c.txt combines to
                // C:\a\..\c.txt, which Uri collapses to C:\c.txt.
                if (!string.IsNullOrEmpty(GetCurrentFilePath()) && IsValidPath(text) && !Path.IsPathRooted(text) && !FileSystemUtil.PathIsUNC(text) && !FileSystemUtil.PathIsUNC(GetCurrentFilePath()) && !text.StartsWith(ResourceStrings.auk(-1152323992)))
                {
                    Uri uri = new Uri(Path.Combine(Path.GetDirectoryName(GetCurrentFilePath()), text));
                    // AbsolutePath is percent-escaped and uses forward slashes, so it is unescaped
                    // and the slashes are turned back to backslashes.
                    text = Uri.UnescapeDataString(uri.AbsolutePath);
                    text = text.Replace('/', '\\');
                }
                string text2 = FileDialogService.foy(GetResolverKey(), true, text);
                if (text2 != null)
                {
                    SetText(text2);
                    OnSubmitted(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by Submitted handlers, after the text has
                // already been replaced.
                MessageDisplay.hrc(ResourceStrings.auk(-1152382115) + ex.Message);
            }
        }

        public string GetTrimmedText()
        {
            return base.Text.Trim();
        }

        public void SetText(string e)
        {
            base.Text = e;
        }

        private bool IsValidPath(string e)
        {
            return e.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        public bool Validate(bool e, Action s)
        {
            // An empty entry fails only when e is true, and it passes IsValidPath. Each failure
            // runs s first, then focuses the box and shows a message.
            if (e && string.IsNullOrEmpty(GetTrimmedText()))
            {
                if (s != null)
                {
                    s();
                }
                Focus();
                MessageDisplay.hrc(ResourceStrings.auk(-1152323734));
                return false;
            }
            if (!IsValidPath(GetTrimmedText()))
            {
                if (s != null)
                {
                    s();
                }
                Focus();
                MessageDisplay.hrc(ResourceStrings.auk(-1152323700));
                return false;
            }
            return true;
        }

        public event EventHandler Submitted;

        protected void OnSubmitted(EventArgs e)
        {
            Submitted?.Invoke(this, e);
        }

        private void OnBrowseButtonMouseLeftButtonUp(object e, MouseButtonEventArgs s)
        {
            ResolveFile();
        }
    }
}
