/*
 * Modal editor for a short character sequence of at most eight characters, exchanged with callers
 * as a hex string through ShowEditor. Characters can come from a grid of 128 buttons for codes 0
 * to 127. They can also be typed (codes 32 to 255) or pasted from the clipboard. Each one is shown
 * as a bordered panel in CharPanel whose Tag holds the char. GetHexString reads those tags back in
 * display order, so CharPanel's children are the only store of the sequence. A clipboard monitor
 * subscription keeps the paste button's enabled state current and is removed when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;

namespace CharInput
{
	/// <summary>
	/// Interaction logic for ClipboardChars.xaml
	/// </summary>
	internal sealed partial class CharSequenceWindow : EditorWindowBase
	{
		public CharSequenceWindow()
		{
			this.InitializeComponent();
            // The singleton's event holds a delegate to this window, and OnClosed removes it;
            // otherwise the closed window stays referenced and keeps receiving UpdateControls
            // calls.
            ClipboardMonitor.Instance.ClipboardChanged += Clipboard_ChangedHandler;
		}

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SizeToContent = SizeToContent.Width;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            TextCompositionManager.AddTextInputHandler(this, mInputTextCompositionEventHandler);
            LoadCharButtons();            
            UpdateControls();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Backspace removes the last entry. Ctrl+V pastes only when Control is the sole
            // modifier, so Ctrl+Shift+V does nothing here.
            if (e.Key == Key.Back)
                RemoveCharDefinition();
            else if (e.Key == Key.V && Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                AddCharsFromClipboard();
            }
            base.OnKeyDown(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            ClipboardMonitor.Instance.ClipboardChanged -= Clipboard_ChangedHandler;
            base.OnClosed(e);
        }
        
        private void mWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // ActualWidth is the width laid out from the content. Equal Min and Max widths pin it,
            // so the resize grip only changes the height.
            this.MinWidth = this.ActualWidth;
            this.MaxWidth = this.MinWidth;
        }
        
        private void Clipboard_ChangedHandler(object sender, EventArgs e)
        {
            UpdateControls();   
        }

        private void mInputTextCompositionEventHandler(object sender, TextCompositionEventArgs e)
        {
            // Prevent the text input from going into the host environment as well.
            e.Handled = true;
            // Accepts exactly one character in the range 32 to 255: typing "é" (code 233) is
            // added, while "€" (code 8364) or a two-char string such as a surrogate pair is
            // ignored. Length is checked before Convert.ToChar, which throws on strings that are
            // not exactly one character long.
            if (string.IsNullOrEmpty(e.Text) || e.Text.Any(c => c < 32)) // control character.
                return;
            if (e.Text.Length > 1)
                return;
            char cText = Convert.ToChar(e.Text);
            if (cText > 255)
                return;
            AddCharToList(cText);
            UpdateControls();
        }

        private StackPanel CreateCharPanel(char pChar)
        {
            // The same layout serves grid buttons and sequence entries: the glyph on top, a
            // one-pixel gray rule, then the hex code. Codes below 32 have no visible glyph and
            // show as "_".
            StackPanel charPanel = TimerFactory.GetStackPanel(Orientation.Vertical);
            TextBlock repreTextBlock = new TextBlock()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Text = (pChar < (int)' ' ? "_" : pChar.ToString()),
                FontSize = 14,
                Margin = new Thickness(3)
            };
            charPanel.Children.Add(repreTextBlock);
            Rectangle horizontalLine = new Rectangle()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Fill = System.Windows.Media.Brushes.LightGray,
                Height = 1,
                Margin = new Thickness(0),
            };
            charPanel.Children.Add(horizontalLine);
            TextBlock hexTextBlock = new TextBlock()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Text = TextSeparator.CharToHexString(pChar),
                FontSize = 10,
                Margin = new Thickness(3)
            };
            charPanel.Children.Add(hexTextBlock);
            return charPanel;
        }

        private void LoadCharButtons()
        {
            int iRow = 0, iColumn = 0, iMaxRow = 7;
            // iRow cycles 0 to 7 and iColumn advances after every eighth button, giving 16
            // columns: code 8 lands at iRow 0, iColumn 1 and code 127 at iRow 7, iColumn 15.
            for (int iAsc = 0; iAsc < 128; iAsc++)
            {
                StackPanel charPanel = CreateCharPanel((char)iAsc);
                // Tag holds the code as a boxed int. mCharButton_Click unboxes it with (int),
                // which only works while it stays an int.
                Button charButton = new Button()
                {
                    Content = charPanel,
                    Template = (ControlTemplate)this.FindResource("accentColoredTransparentButtonTemplate"),
                    Margin = new Thickness(5),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    Width = 40,
                    Height = 50,
                    Tag = iAsc
                };
                charButton.Click += new RoutedEventHandler(mCharButton_Click);
                WpfUtil.AddToGrid(charButton, CharGrid, iRow, iColumn, 1, 1);
                if (++iRow > iMaxRow)
                {
                    iRow = 0;
                    iColumn += 1;
                }
            }
        }

        private void mCharButton_Click(object sender, RoutedEventArgs e)
        {
            int iAsc = (int)((Button)sender).Tag;
            AddCharToList((char)iAsc);
            UpdateControls();
        }

        private void mClearButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveCharDefinition();
        }

        private void mPasteButton_Click(object sender, RoutedEventArgs e)
        {
            AddCharsFromClipboard();
        }

        private void RemoveCharDefinition()
        {
            if (CharPanel.Children.Count > 0)
            {
                CharPanel.Children.RemoveAt(CharPanel.Children.Count - 1);
                UpdateControls();
            }
        }
        
        private void AddCharsFromClipboard()
        {
            try
            {
                if (ClipboardContainsText())
                {
                    string strClipboard = Clipboard.GetText();
                    // Trimmed to match the eight-entry limit that AddCharToList keeps.
                    strClipboard = StringUtil.Left(strClipboard, 8);
                    // A single character outside 32 to 255 rejects the whole paste. The check
                    // comes before Clear, so a rejected paste leaves the current sequence intact.
                    // Unlike the grid, pasting cannot add codes 0 to 31.
                    if (strClipboard.Any(c => c < 32 || c > 255))
                    {
                        MessageHelper.ShowWarning("Title_CLRD", this);
                        return;
                    }
                    // Pasting replaces the sequence rather than appending to it.
                    CharPanel.Children.Clear();
                    foreach (var chrItem in strClipboard)
                        AddCharToList(chrItem);
                    UpdateControls();                    
                }
            }
            catch (Exception ex)
            {
                // Clipboard access can throw, for instance when another process holds the
                // clipboard open. The error text is shown as a warning instead of propagating.
                MessageHelper.ShowWarning("Title_CLRD" + Header.DOUBLE_DOT_SEP + ex.Message);
            }
        }

        private bool ClipboardContainsText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        private void UpdateControls()
        {
            // Clear and Backspace need at least one entry. Paste follows the clipboard's current
            // content, which the monitor event refreshes.
            WpfUtil.EnableControls(CharPanel.Children.Count > 0, ClearLastButton, BackspaceButton);
            WpfUtil.EnableControls(ClipboardContainsText(), ClipboardPasteButton);
        }
        
        private void mOkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void AddCharToList(char c)
        {
            StackPanel charPanel = CreateCharPanel(c);
            Border charPanelBorder = TimerFactory.GetContentBorder(charPanel,
                Header.PANEL_COLOR, Header.PANEL_COLOR_BORDER,
                new Thickness(1), new Thickness(5), new CornerRadius(2));
            charPanelBorder.Width = 40;
            charPanelBorder.Height = 50;
            charPanelBorder.Child = charPanel;
            // At most eight entries: when full, the last entry (index 7) is dropped before
            // appending, so the new character replaces it. With "ABCDEFGH" shown, typing "X" gives
            // "ABCDEFGX".
            if (CharPanel.Children.Count == 8)
                CharPanel.Children.RemoveAt(7);
            // GetHexString reads this boxed char back with a (char) cast, so it must stay a char.
            charPanelBorder.Tag = c;
            CharPanel.Children.Add(charPanelBorder);
        }

        public string GetHexString()
        {
            // OfType keeps the children in display order, which is the sequence order.
            List<Border> lstBorder = CharPanel.Children.OfType<Border>().ToList();
            char[] chars = new char[lstBorder.Count];
            for (int i = 0; i <= lstBorder.Count - 1; i++)
                chars[i] = (char)lstBorder[i].Tag;
            return TextSeparator.CharsToHexString(chars);
        }

        public void SetFromHexString(string pHexText)
        {
            // Cleared before parsing, so a hex string that fails to parse, or yields null, leaves
            // an empty sequence; parse exceptions are swallowed. Longer input is capped by
            // AddCharToList, which keeps the first seven characters and the last: ten characters
            // "0123456789" end up as "01234569".
            CharPanel.Children.Clear();
            try
            {
                char[] chars = TextSeparator.HexStringToChars(pHexText);
                if (chars != null)
                {
                    foreach (char chr in chars)
                        AddCharToList(chr);
                }
            }
            catch
            {
            }
            finally
            {
                UpdateControls();
            }

        }

        /// <summary>
        /// Edits a hex string of a character list in a form of window.
        /// </summary>
        /// <param name="pHexString"></param>
        /// <param name="pOwnerWindow"></param>
        /// <returns></returns>
        public static bool ShowEditor(ref string pHexString, System.Windows.Window pOwnerWindow)
        {
            CharSequenceWindow dialog = new CharSequenceWindow();
            dialog.Owner = pOwnerWindow;
            dialog.SetFromHexString(pHexString);
            // Closing without OK leaves DialogResult unset and ShowDialog returns false, so the
            // cast does not meet null and the caller's string stays unchanged.
            bool bValue = (bool)dialog.ShowDialog();
            if (bValue)
                pHexString = dialog.GetHexString();
            return bValue;
        }
    }
}
