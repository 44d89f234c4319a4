using System.Windows;
using Morph.CSContracts;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed partial class TextSeparatorDialog : BaseWindow
{
    public TextSeparatorDialog()
    {
        InitializeComponent();

        // The separators offered, the line break chosen (the list the paste prompt of the check list offers).
        SeparatorCombo.InitializeInclude(TextSeparatorType.LineBreak, new[]
        {
            TextSeparatorType.LineBreak,
            TextSeparatorType.Comma,
            TextSeparatorType.Semicolon,
            TextSeparatorType.Tab,
            TextSeparatorType.Space,
            TextSeparatorType.Pipe,
            TextSeparatorType.Custom
        });

        // Registered here, removed in OnClosed.
        ClipboardMonitor.Instance.ClipboardChanged += OnClipboardChanged;
    }

    #region Events

    /// <summary>
    /// Unsubscribing here matters because the monitor is a shared singleton; without it, a closed
    /// dialog stays referenced and keeps reacting to clipboard changes.
    /// </summary>
    protected override void OnClosed(System.EventArgs e)
    {
        // Odregistrovat se z monitoru
        ClipboardMonitor.Instance.ClipboardChanged -= OnClipboardChanged;
        base.OnClosed(e);
    }


    private void OnClipboardChanged(object sender, System.EventArgs e)
    {
        UpdateControls();
    }

    #endregion

    #region Private methods

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    /// <summary>
    /// Povoli/zakaze ovladaci tlacitka
    /// </summary>
    private void UpdateControls()
    {
        // The confirm button is enabled only while the clipboard holds text, so the dialog cannot
        // be confirmed with nothing to paste.
        WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), PasteTarget);
    }

    /// <summary>
    /// Vrati vybrany oddelovac
    /// </summary>
    private TextSeparatorType GetSelectedSeparator()
    {
        return SeparatorCombo.SelectedEnumValue<TextSeparatorType>();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Vrati, ze bylo vybrano vstupu jako jedne hodnoty
    /// </summary>
    public bool IsSecondChoice()
    {
        // Index 1 of the radio group is the option to take the input as one value; any other
        // index, including none selected, means split by the separator.
        return SeparatorList.SelectedIndex == 1;
    }

    /// <summary>
    /// Nastavi predvoleny text
    /// </summary>
    public void SetDefaultSeparator(string text)
    {
        SeparatorList.ItemsText = text;
    }

    /// <summary>
    /// Vrati vybrany oddelovac, pokud je mozno
    /// </summary>
    public static bool PromptSeparator(out TextSeparatorType separator, out bool singleValue, string title,
        string defaultText, Window owner)
    {
        // The out values are set before showing the dialog so that a cancelled dialog still
        // returns defined values: LineBreak and not single value.
        singleValue = false;
        separator = TextSeparatorType.LineBreak;

        var win = new TextSeparatorDialog
        {
            Owner = owner
        };

        // An empty title or default text keeps whatever the dialog already has instead of
        // overwriting it.
        if (!string.IsNullOrEmpty(title))
        {
            win.Title = title;
        }

        if (!string.IsNullOrEmpty(defaultText))
        {
            win.SetDefaultSeparator(defaultText);
        }

        // ShowDialog returns a nullable bool; only an explicit true, set by the confirm button,
        // counts as acceptance.
        if (win.ShowDialog() == true)
        {
            separator = win.GetSelectedSeparator();
            singleValue = win.IsSecondChoice();
            return true;
        }

        return false;
    }

    #endregion
}
