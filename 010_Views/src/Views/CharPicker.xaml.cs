/*
 * A modal dialog for composing a short character sequence of up to eight characters and returning
 * it as a hex string. Characters come from a 128-button grid, typed text, or the clipboard, and
 * each becomes a tagged border in SelectedPanel. The order of the borders in SelectedPanel is the
 * sequence that GetHexValue encodes. Prompt is the entry point: it loads an existing hex value,
 * shows the dialog, and writes the new value back only when the user confirms. After every change,
 * ClipboardAffectControls updates which buttons are enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interactie-logica voor CharPicker.xaml
    /// </summary>
    internal sealed partial class CharPicker : DialogWindowBase
    {
        public CharPicker()
        {
            InitializeComponent();
            // The monitor is a shared instance, so this handler is removed in OnClosed; otherwise
            // the monitor would keep the closed window alive.
            ClipboardMonitor.Instance.ClipboardChanged += Instance_ClipboardChanged;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The width is sized to the grid here, then frozen in OnLoaded once it has been
            // measured.
            SizeToContent = SizeToContent.Width;
            ResizeMode = ResizeMode.CanResizeWithGrip;

            //TextData
            TextCompositionManager.AddTextInputHandler(this, new TextCompositionEventHandler(OnTextInput));

            // The grid is built before the buttons are first enabled, so the initial state
            // reflects an empty selection.
            FillCharGrid();
            ClipboardAffectControls();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                // Backspace and Ctrl+V are handled here because they do not arrive through
                // OnTextInput as printable text.
                RemoveLastChar();
            }
            else if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                PasteFromClipboard();
            }

            base.OnKeyDown(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            ClipboardMonitor.Instance.ClipboardChanged -= Instance_ClipboardChanged;
            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Pinning MinWidth and MaxWidth to the measured width leaves the resize grip able to
            // change only the height.
            MinWidth = ActualWidth;
            MaxWidth = MinWidth;
        }

        private void Instance_ClipboardChanged(object sender, EventArgs e)
        {
            ClipboardAffectControls();
        }

        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            // The input is marked handled before the filters run, so rejected input is swallowed
            // as well.
            e.Handled = true;
            if (string.IsNullOrEmpty(e.Text))
                return;
            //Control character niet
            if (e.Text.Any(r => r < 32))
                return;
            // Only single characters in the range 32 to 255 get through. Multi-character
            // compositions and characters above 255 are dropped.
            if (e.Text.Length > 1)
                return;
            char ch = Convert.ToChar(e.Text);
            if (ch > 255)
                return;
            AddChar(ch);
            ClipboardAffectControls();
        }

        private StackPanel CreateCharPanel(char ch)
        {
            // Each tile is a vertical stack: the glyph, a one-pixel divider, and the hex code
            // underneath.
            var panel = ControlFactory.hvg(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            var memorie = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = ch < 32 ? "\xAE" : ch.ToString(),
                FontSize = 14,
                Margin = new Thickness(3)
            };
            panel.Children.Add(memorie);
            var deel = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Fill = Brushes.LightGray,
                Height = 1,
                Margin = new Thickness(0)
            };
            panel.Children.Add(deel);

            var hex = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Text = TextSeparator.CharToHexString(ch),
                    FontSize = 10,
                    Margin = new Thickness(3)
                };
            panel.Children.Add(hex);

            return panel;
        }

        private void FillCharGrid()
        {
            int col = 0;
            int row = 0;
            // This creates 128 buttons in rows of eight, which gives 16 rows. For example, i = 9
            // goes to col 1, row 1. The Tag holds i as a boxed int, which Option_Click unboxes.
            for (int i = 0; i <= 127; i++)
            {
                var panel = CreateCharPanel((char)i);
                var option = new Button
                {
                    Content = panel,
                    Template = (ControlTemplate)FindResource(ResourceNames.RoundButton),
                    Margin = new Thickness(5),
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Width = 40,
                    Height = 50,
                    Tag = i
                };
                option.Click += Option_Click;
                WpfUtil.AddToGrid(option, CharGrid, col, row, 1, 1);
                col++;
                if (col > 7)
                {
                    col = 0;
                    row++;
                }
            }
        }

        private void Option_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // The Tag is unboxed as int because FillCharGrid stored an int, not a char.
            var ch = (int)button.Tag;
            AddChar((char)ch);
            ClipboardAffectControls();
        }

        private void BackspaceButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveLastChar();
        }

        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            PasteFromClipboard();
        }

        private void RemoveLastChar()
        {
            // On an empty selection this does nothing and leaves the button states unchanged.
            if (SelectedPanel.Children.Count > 0)
            {
                SelectedPanel.Children.RemoveAt(SelectedPanel.Children.Count - 1);
                ClipboardAffectControls();
            }
        }

        private void PasteFromClipboard()
        {
            try
            {
                if (ClipboardContainsText())
                {
                    var tekst = System.Windows.Clipboard.GetText();
                    //inhoud zonder tabs en enters beheren
                    tekst = tekst.Left(8);
                    // Pasted text is checked against 32 to 255, the same range the keyboard
                    // accepts. If it fails, the current selection is kept, because the Clear below
                    // is never reached.
                    if (tekst.Any(r => r < 32 || r > 255))
                    {
                        MessageDisplay.jdc("Tekst bevat control karakters. Een string met alleen ascii karakters plakken.", this);
                        return;
                    }
                    // A valid paste replaces the whole selection rather than adding to it.
                    SelectedPanel.Children.Clear();
                    foreach (char ch in tekst)
                    {
                        AddChar(ch);
                    }
                    ClipboardAffectControls();
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the clipboard is reported instead of being passed on
                // to the caller.
                MessageDisplay.jdc("Probleem met het plakken van de tekst.\n" + ex.Message);
            }
        }

        private bool ClipboardContainsText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        private void ClipboardAffectControls()
        {
            // OK and Backspace are enabled only when at least one character is selected. Paste
            // follows the current clipboard content.
            WpfUtil.EnableControls(SelectedPanel.Children.Count > 0, OkButton, BackspaceButton);

            WpfUtil.EnableControls(ClipboardContainsText(), PasteButton);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, and ShowDialog in Prompt then returns
            // true.
            DialogResult = true;
        }
        private void AddChar(char ch)
        {
            var panel = CreateCharPanel(ch);
            var border = ControlFactory.hvb(panel, "SeparatorTemplate", ResourceNames.Round, new Thickness(1), new Thickness(5), new CornerRadius(2), null);
            border.Width = 40;
            border.Height = 50;
            border.Child = panel;
            
            // The selection is capped at eight. When it is full, the eighth entry is replaced, so
            // with ABCDEFGH, adding X gives ABCDEFGX.
            if (SelectedPanel.Children.Count == 8)
                SelectedPanel.Children.RemoveAt(7);
            // The char stored in the Tag is what GetHexValue reads back, so every Border in
            // SelectedPanel must carry a char Tag.
            border.Tag = ch;
            SelectedPanel.Children.Add(border);
        }

        public string GetHexValue()
        {
            // The borders are read in panel order, which is the order the characters were added.
            var chars = SelectedPanel.Children.OfType<Border>().ToList();
            var charArray = new char[chars.Count];
            for (int i = 0; i <= chars.Count -1; i++)
            {
                charArray[i] = (char)chars[i].Tag;
            }

            return TextSeparator.CharsToHexString(charArray);
        }

        public void LoadHexValue(string text)
        {
            // The panel is cleared first, so a null, empty, or unparsable input leaves an empty
            // selection.
            SelectedPanel.Children.Clear();

            try
            {
                //leeg of null string
                var chars = TextSeparator.HexStringToChars(text);
                // A null result from the conversion is treated the same as no characters.
                if (chars != null)
                {
                    foreach (var ch in chars)
                    {
                        AddChar(ch);
                    }
                }
            }
            catch
            {
                //none hex string
                return;
            }
            finally
            {
                // This runs even after the catch returns, so the button states always match the
                // loaded content.
                ClipboardAffectControls();
            }
        }

        public static bool Prompt(ref string undefined, Window owner)
        {
            var memoryDialog = new CharPicker()
            {
                Owner = owner
            };
            memoryDialog.LoadHexValue(undefined);
            // The window is modal. The value is written back only when OK set DialogResult to
            // true, so cancelling leaves the caller's string unchanged.
            var dialogresult = memoryDialog.ShowDialog().Value;
            if (dialogresult)
            {
               undefined = memoryDialog.GetHexValue();
            }
            return dialogresult;
        }
    }
}
