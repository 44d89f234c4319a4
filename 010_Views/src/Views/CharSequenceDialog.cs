/*
 * Lets the user build a sequence of up to eight characters, each with a code from 0 to 255, and
 * returns it as a hex string. A grid of 128 buttons adds the codes 0 to 127; typed characters and
 * pasted clipboard text can also add codes up to 255. Each character is kept as a bordered panel
 * in CharStackPanel, with the character itself stored in the border's Tag, and GetCharsAsHex and
 * SetCharsFromHex convert between those panels and a hex string through TextSeparator.
 * EditHexString is the entry point: it loads a hex string, shows the dialog modally and writes the
 * result back only on OK.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for StringExplorer.xaml
/// </summary>
internal sealed partial class CharSequenceDialog : DialogWindowBase
{
    public CharSequenceDialog()
    {
        InitializeComponent();
        // The handler is removed in OnClosed; without that, the ClipboardMonitor instance would
        // keep referencing this window after it closes.
        ClipboardMonitor.Instance.ClipboardChanged += OnClipboardChanged;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SizeToContent = SizeToContent.Width;
        ResizeMode = ResizeMode.CanResizeWithGrip;

        // Typed characters come in through text composition rather than key codes, so keyboard
        // layouts and shifted characters are handled for us.
        TextCompositionManager.AddTextInputHandler(this, OnTextComposition);
        CreateAsciiPanels();
        EnableControllers();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Back)
        {
            DeleteLastAscii();
        }
        else if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
        {
            PasteClipboard();
        }
        base.OnKeyDown(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        ClipboardMonitor.Instance.ClipboardChanged -= OnClipboardChanged;
        base.OnClosed(e);
    }

    private void OnSizeChanged(object sender, RoutedEventArgs e)
    {
        // Setting MinWidth and MaxWidth to the current width fixes the width that SizeToContent
        // chose, so the resize grip can only change the height.
        MinWidth = ActualWidth;
        MaxWidth = MinWidth;
    }

    private void OnClipboardChanged(object? sender, EventArgs e)
    {
        EnableControllers();
    }

    private void OnTextComposition(object sender, TextCompositionEventArgs e)
    {
        // Every composition is marked handled, even one that is rejected, so typed text never
        // reaches other controls in the window.
        e.Handled = true;

        // Rejects control characters and any composition of more than one character; for example,
        // "é" (code 233) is accepted and "€" (code 8364) fails the check against 255.
        if (string.IsNullOrEmpty(e.Text) || e.Text.Any(r => r < 32))
            return;

        if (e.Text.Length > 1)
            return;

        char result = Convert.ToChar(e.Text);
        if (result > 255)
            return;

        AddAscii(result);
        EnableControllers();
    }

    private StackPanel CreatePanel(char c)
    {
        var panel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

        var tb1 = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = c < 32 ? "<CTRL>" : c.ToString(),
            FontSize = 14,
            Margin = new Thickness(3)
        };
        panel.Children.Add(tb1);

        var stkvLine = new Rectangle();
        stkvLine.HorizontalAlignment = HorizontalAlignment.Stretch;
        stkvLine.Fill = Brushes.LightGray;
        stkvLine.Height = 1;
        stkvLine.Margin = new Thickness(0);
        panel.Children.Add(stkvLine);

        var tb2 = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = TextSeparator.CharToHexString(c),
            FontSize = 10,
            Margin = new Thickness(3)
        };
        panel.Children.Add(tb2);
        return panel;
    }

    private void CreateAsciiPanels()
    {
        var row = 0;
        var column = 0;

        // The grid is filled by column: row advances first and wraps after 7. For example, code 8
        // lands in row 0 of column 1, so the 128 codes fill 16 columns of 8 rows.
        for (int i = 0; i <= 127; i++)
        {
            var panel = CreatePanel((char)i);

            var button = new Button();
            button.Content = panel;
            button.Template = (ControlTemplate)FindResource("CtBtnQuiet");
            button.Margin = new Thickness(5);
            button.VerticalContentAlignment = VerticalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.Width = 40;
            button.Height = 50;
            // The Tag holds a boxed int, which OnAsciiClick unboxes with an int cast.
            button.Tag = i;
            button.Click += OnAsciiClick;

            WpfUtil.AddToGrid(button, CharGrid, row, column, 1, 1);

            if (++row > 7)
            {
                row = 0;
                column++;
            }
        }
    }

    private void OnAsciiClick(object sender, RoutedEventArgs e)
    {
        int i = (int)((Button)sender).Tag;
        AddAscii((char)i);
        EnableControllers();
    }

    private void OnDeleteClick(object sender, RoutedEventArgs e)
    {
        DeleteLastAscii();
    }

    private void OnPasteClipboardClick(object sender, RoutedEventArgs e)
    {
        PasteClipboard();
    }

    private void DeleteLastAscii()
    {
        if (CharStackPanel.Children.Count > 0)
        {
            CharStackPanel.Children.RemoveAt(CharStackPanel.Children.Count - 1);
            EnableControllers();
        }
    }

    private void PasteClipboard()
    {
        try
        {
            if (IsClipboardTextAvailable())
            {
                string clipboardStr = Clipboard.GetText();
                clipboardStr = StringUtil.Left(clipboardStr, 8);

                // Any character outside the range 32 to 255 rejects the whole paste and leaves the
                // current sequence as it was; otherwise the sequence is replaced.
                if (clipboardStr.Any(r => r < 32 || r > 255))
                {
                    MessageDialogs.ShowError("Not all characters in the Clipboard-Text are accepted.", this);
                    return;
                }

                CharStackPanel.Children.Clear();

                foreach (char c in clipboardStr)
                {
                    AddAscii(c);
                }
                EnableControllers();
            }
        }
        catch (Exception e)
        {
            MessageDialogs.ShowError("Could not handle the Clipboard: " + e.Message, this);
        }
    }

    private bool IsClipboardTextAvailable()
    {
        return WpfUtil.ClipboardContainsText();
    }

    private void EnableControllers()
    {
        // The copy and cancel buttons are enabled only while at least one character is in the
        // sequence.
        WpfUtil.EnableControls(CharStackPanel.Children.Count > 0, new UIElement[] { CopyButton, BtnCancel });
        WpfUtil.EnableControls(IsClipboardTextAvailable(), new UIElement[] { BtnPasteFromClipboard });
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = true;
    }

    private void AddAscii(char c)
    {
        var panel = CreatePanel(c);
        var border = ControlFactory.CreateBorder(panel,
                                  "RsaeCtrlItemBorderStyle",
                                  "RscCtrlItemBorderBrush",
                                  new Thickness(1),
                                  new Thickness(5),
                                  new CornerRadius(2),
                                  null);
        border.Width = 40;
        border.Height = 50;
        border.Child = panel;

        // When eight characters are already shown, the last one is removed first, so a new
        // character takes the place of the eighth and the sequence never grows beyond eight.
        if (CharStackPanel.Children.Count == 8)
        {
            CharStackPanel.Children.RemoveAt(7);
        }

        // The Tag holds a char, which GetCharsAsHex reads back with a char cast; storing any other
        // type there would make that cast throw.
        border.Tag = c;
        CharStackPanel.Children.Add(border);
    }

    public string GetCharsAsHex()
    {
        var charColumns = CharStackPanel.Children.OfType<Border>().ToList();
        var chars = new char[charColumns.Count];

        for (int i = 0; i <= charColumns.Count - 1; i++)
        {
            chars[i] = (char)charColumns[i].Tag;
        }
        return TextSeparator.CharsToHexString(chars);
    }

    public void SetCharsFromHex(string hexstring)
    {
        CharStackPanel.Children.Clear();

        // A hex string that fails to parse is ignored; any characters added before the failure
        // stay, and the finally block still refreshes the buttons.
        try
        {
            var cc = TextSeparator.HexStringToChars(hexstring);
            if (cc != null)
            {
                foreach (var c in cc)
                {
                    AddAscii(c);
                }
            }
        }
        catch
        {
            //ignore
        }
        finally
        {
            EnableControllers();
        }
    }

    public static bool EditHexString(ref string s, Window owner)
    {
        var dialog = new CharSequenceDialog() { Owner = owner };
        dialog.SetCharsFromHex(s);

        // A null result from ShowDialog counts as cancel, and in that case the caller's string is
        // left unchanged.
        var res = dialog.ShowDialog() ?? false;
        if (res)
        {
            s = dialog.GetCharsAsHex();
        }
        return res;
    }
}
