/*
 * Turns clipboard text into a Dataset. The separator combo boxes start from defaults and are
 * re-detected from the clipboard text on creation and on every clipboard change. Controls are
 * disabled while the clipboard holds no text. Paste checks the separators and parses on a
 * background task, using the legacy or new parser as a feature flag selects. It then stores the
 * result and closes with a true dialog result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Text;
using Morph.DataDrivers.Util;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph;

partial class PasteDataDialog : DialogWindowBase
{
    #region Properties

    /// <summary>
    /// When false, the no-headers checkbox is hidden and its value ignored, because
    /// areColumnsHeaders is forced to true.
    /// </summary>
    public bool AllowNoHeaders { get; private set; } = true;

    #endregion

    public PasteDataDialog(DecimalSeparator defaultDecimalSeparator = DecimalSeparator.Point)
    {
        InitializeComponent();
        cboSeparator.Initialize(TextSeparatorType.Comma, new[] { TextSeparatorType.Custom, TextSeparatorType.Tab });
        cboDecimalSeparator.Initialize<DecimalSeparator>(defaultDecimalSeparator);
        cboThousandSeparator.Initialize<ThousandSeparator>();
        // Subscribed here and removed in OnClosed, so the shared monitor stops calling this dialog
        // once it is closed.
        ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
        AutoParsingDetectOptions();
    }

    #region Properties

    public Dataset? Dataset
    {
        get;
        private set;
    }

    #endregion

    #region Overrides

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Escape closes without setting DialogResult, so ShowPasteDataDialog returns null.
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            Close();
            e.Handled = true;
        }
        base.OnPreviewKeyDown(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;
        base.OnClosed(e);
    }

    #endregion

    #region Event handlers

    void window_Loaded(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    void clipboardMonitor_ClipboardChanged(object? sender, EventArgs e)
    {
        SetAvailabilityOfControls();
    }
 
    void SetAvailabilityOfControls()
    {
        var containsText = WpfUtil.ClipboardContainsText();
        WpfUtil.SetVisibility(!containsText, lblNoData);
        btnPaste.IsEnabled = containsText;
        WpfUtil.SetVisibility(AllowNoHeaders, chkNoColumnHeaders);
        chkNoColumnHeaders.IsEnabled = containsText;
        cboSeparator.IsEnabled = containsText;
        cboDecimalSeparator.IsEnabled = containsText;
        cboThousandSeparator.IsEnabled = containsText;
        AutoParsingDetectOptions();
    }

    /// <summary>
    /// Detection starts from the current combo selections and the default single-character
    /// separators. If it fails, the controls keep their values; otherwise all three separators and
    /// the header checkbox are overwritten.
    /// </summary>
    void AutoParsingDetectOptions()
    {
        if (!WpfUtil.ClipboardContainsText())
            return;

        var clipboardText = Clipboard.GetText();
        if (!DataDriversUtil.TryDetectParsingOptionsForString(
            clipboardText,
            TextSeparatorType,
            DecimalSeparator,
            ThousandSeparator,
            TextSeparator.GetDefaultSingleCharSeparators(),
            out var args))
        {
            return;
        }

        cboSeparator.Initialize(args!.Delimiter, new[] { TextSeparatorType.Custom, TextSeparatorType.Tab });
        cboDecimalSeparator.Initialize(args.DecimalSeparator);
        cboThousandSeparator.Initialize(args.GroupSeparator);
        chkNoColumnHeaders.IsChecked = args.ColumnsDontHaveHeaders;
    }

    async void btnPaste_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string text = Clipboard.GetText();
            if (string.IsNullOrEmpty(text))
                return;

            // IsChecked is taken as non-null, as for a two-state checkbox.
            var areColumnsHeaders = !AllowNoHeaders || chkNoColumnHeaders.IsChecked!.Value;
            var decSep = DecimalSeparator;
            var thousandSep = ThousandSeparator;
            var separator = TextSeparator;
            // A separator pair rejected here stops the paste before the wait cursor or blocking
            // dialog appears.
            if (!ValidationHelper.ValidateSeparators(decSep, thousandSep, cboDecimalSeparator))
                return;

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            DialogLauncher.ShowBlockingDialog(LocalizeText("Loading pasted content..."), null, null, 200);
            // Parsing runs off the UI thread; every control value it needs was read into locals
            // beforehand, since controls can only be read on the UI thread.
            Dataset dataset = await Task.Run(() =>
                Engine.FeatureFlags.UseLegacyCsvParser ?
                    ClipboardTextImportDriver.ParseDataset(text, areColumnsHeaders, separator, decSep, thousandSep) :
                    NewClipboardTextImportDriver.ParseDataset(text, areColumnsHeaders, separator, decSep, thousandSep));
            DialogLauncher.OnDialogClosed();
            Dataset = dataset;
            // Setting DialogResult closes the modal dialog.
            DialogResult = true;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        catch (Exception ex)
        {
            // On failure the cursor and blocking dialog are reset and the dialog stays open for
            // another try.
            System.Windows.Input.Mouse.OverrideCursor = null;
            DialogLauncher.OnDialogClosed();
            GetErrorReporter()?.Invoke(ex, "Unable to paste data.", "Paste Data Error");
        }
    }

    #endregion

    #region Private properties

    TextSeparator TextSeparator
    {
        // Built fresh from the combo selection on each read.
        get { return new TextSeparator(TextSeparatorType); }
    }

    TextSeparatorType TextSeparatorType
    {
        get { return cboSeparator.SelectedEnumValue<TextSeparatorType>(); }
    }

    DecimalSeparator DecimalSeparator
    {
        get { return cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>(); }
    }

    ThousandSeparator ThousandSeparator
    {
        get { return cboThousandSeparator.SelectedEnumValue<ThousandSeparator>(); }
    }

    #endregion

    #region Public methods

    public static Dataset? ShowPasteDataDialog(DecimalSeparator defaultDecimalSeparator = DecimalSeparator.Point, bool allowNoHeaders = true, Window? owner = null)
    {
        var dialog = new PasteDataDialog(defaultDecimalSeparator)
        {
            AllowNoHeaders = allowNoHeaders,
            Owner = owner
        };
        // ShowDialog gives null or false whenever the dialog closes without a successful paste.
        if (dialog.ShowDialog().GetValueOrDefault())
            return dialog.Dataset;

        return null;
    }

    #endregion
}
