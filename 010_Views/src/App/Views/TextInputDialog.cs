/*
 * A modal dialog that asks for one line of text under a prompt. ShowInputDialog fills it in, shows
 * it, and writes the trimmed text back only when OK closes it. On every resize the grid columns
 * are recomputed, so the prompt column fits its text but stays within half the inner width.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
namespace App.Views
{
    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    internal sealed partial class TextInputDialog : DialogWindowBase
    {
        public TextInputDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Width;
        }

        protected override void OnActivated(EventArgs e)
        {
            // Focus returns to the input box on every activation, including after switching back
            // to the window.
            InputBox.Focus();
            base.OnActivated(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.rbu<Button>("OK");
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a 416-wide window with 8-wide side borders leaves 400; a prompt 120 wide
            // plus 5 and 5 margin gives 130, inside the bounds 10 and 200. The value column then
            // gets 400 - 130 - 10 = 260.
            var winWidthAjusted = e.NewSize.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2;
            var nameTbWidth = WpfUtil.FormatText(PromptLabel.Text, PromptLabel.FontFamily.ToString(), PromptLabel.FontSize, false, PromptLabel.Foreground).Width;
            var labelColumnWidth = nameTbWidth + PromptLabel.Margin.Left + PromptLabel.Margin.Right;
            NumberUtil.MakeBetween(ref labelColumnWidth, 10, winWidthAjusted / 2);
            LabelColumn.Width = new GridLength(labelColumnWidth);
            var col2Width = winWidthAjusted - labelColumnWidth;
            ValueColumn.Width = new GridLength(col2Width - 10);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, and ShowDialog then returns true.
            DialogResult = true;
        }

        public string GetText()
        {
            // Whitespace is trimmed on read, though SetText stores the value as given.
            return InputBox.Text.Trim();
        }

        public void SetText(string value)
        {
            InputBox.Text = value;
        }

        public string GetPrompt()
        {
            return PromptLabel.Text;
        }

        public void SetPrompt(string value)
        {
            PromptLabel.Text = StringUtil.AppendIfNotEndsWith(value, Environment.NewLine, false);
        }

        public static bool ShowInputDialog(string prompt, ref string text, Window owner)
        {
            var dialog = new TextInputDialog();
            dialog.SetPrompt(prompt);
            dialog.SetText(text);
            dialog.Owner = owner;
            // Once the window closes, ShowDialog is never null and is false if closed without OK;
            // on false, text keeps the caller's value.
            var result = dialog.ShowDialog().Value;
            if (result)
            {
                text = dialog.GetText();
            }
            return result;
        }
    }
}
