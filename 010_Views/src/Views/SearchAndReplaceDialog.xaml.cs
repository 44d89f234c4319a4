/*
 * Modal dialog that asks for search text and whether it is a regular expression. Prompt opens it
 * over an owner window and returns the text and flag as a tuple, or null if the dialog ends
 * without a true result. Enter in the text box and the start button both go through Apply, which
 * closes the dialog only when the search text is not empty. The window's location and size are
 * restored when it initializes and saved whenever it closes, using the catalog's search dialog
 * settings.
 */
using Morph;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input; 

namespace Views
{
    /// <summary>
    /// Interaction logic for SearchAndReplaceDialog.xaml
    /// </summary>
    internal sealed partial class SearchAndReplaceDialog : DialogWindowBase
    {
        public SearchAndReplaceDialog()
        {
#pragma warning disable 612
            InitializeComponent();
#pragma warning restore 612
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Only height follows content; the grip still allows resizing.
            this.SizeToContent = System.Windows.SizeToContent.Height;

            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;

            // Runs after base initialization and after SizeToContent is set, so stored settings
            // are applied last.
            this.ReadConfiguration();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            // Saved on every close, including cancel, before the base handler runs.
            this.SaveConfiguration();

            base.OnClosing(e);
        }

        private void listViewCommands_Loaded(object sender, RoutedEventArgs e)
        {
            // Locking min and max to the loaded height leaves only the width resizable by the
            // grip.
            this.MinHeight = this.Height;
            this.MaxHeight = this.Height;
        }

        private string GetSearchText()
        {
            return this.textEditorSearchText.Text;
        }

        private void SetSearchText(string text)
        {
            this.textEditorSearchText.Text = text;
        }

        private bool GetIsRegex()
        {
            // IsChecked.Value throws InvalidOperationException if the toggle is ever in its null
            // state.
            return this.ToggleOption.IsChecked.Value;
        }

        private void SetIsRegex(bool isRegex)
        {
            this.ToggleOption.IsChecked = isRegex;
        }

        private void textBoxNewName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms like the start button; marking it handled stops further processing of
            // the key.
            if (e.Key == Key.Enter)
            {
                Apply();

                e.Handled = true;
            }
        }

        private void textRegex_TextChanged(object sender, TextChangedEventArgs e)
        {
            ManageStartButtonVisibility();
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void ManageStartButtonVisibility()
        {
            // The control is enabled only while the search text is non-empty.
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.GetSearchText()), this.CancelButton);
        }

        private bool Apply()
        {
            if (!this.textEditorSearchText.ValidateNotEmpty("Search text"))
            {
                return false;
            }

            // Setting DialogResult on a window shown with ShowDialog closes it, which triggers
            // OnClosing and the configuration save.
            this.DialogResult = true; 
             
            return true;
        }

        private void ReadConfiguration()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.CatalogConfiguration.GetSearchDialogSettings());
        }

        private void SaveConfiguration()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.CatalogConfiguration.GetSearchDialogSettings());
        }
         
        public static Tuple<string, bool> Prompt(Window owner)
        {
            SearchAndReplaceDialog w = new SearchAndReplaceDialog
            {
                Owner = owner
            };

            // GetValueOrDefault treats a null result as false. Item1 is the search text, Item2 the
            // regex flag.
            if (w.ShowDialog().GetValueOrDefault())
            {
                return new Tuple<string, bool>(w.GetSearchText(), w.GetIsRegex());
            }
            else
            { return null; }
        }
    }
}
