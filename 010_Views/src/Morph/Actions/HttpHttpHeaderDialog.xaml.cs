/*
 * Modal dialog that edits a single HttpHeader, opened through the static ShowDialog, which passes
 * in the item, column settings, dataset metadata and the list of frequently used headers. On load
 * it lists the frequent header names, copies the item into the header box and value editor, and
 * sets up the value editor for either column loading or a list of column names. Choosing a
 * frequent header shows its typical values; double-click, Enter or a populate button copies the
 * choice into the fields. Typing a header that matches a frequent one, ignoring case, shows a help
 * link. The item is changed only when OK passes validation, so cancelling leaves it as it was.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.WebRequests;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Actions;
partial class HttpHeaderDialog
{
    public HttpHeaderDialog()
    {
        InitializeComponent();
    }

    public HttpHeader? Item { get; set; }
    public bool AllowColumns { get; set; }
    public MetaDataset? MetaDataset { get; set; }
#nullable disable    
    /// <summary>
    /// These two may be null; the frequent-header methods check FrequentHeaders before using it.
    /// </summary>
    public IEnumerable<string> ColumnNames { get; set; }
    public FrequentHeader[] FrequentHeaders { get; set; }
#nullable restore

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        ResizeMode = ResizeMode.CanResizeWithGrip;
        // Manual sizing lets the window keep the size the user drags it to with the grip, instead
        // of following its content.
        SizeToContent = SizeToContent.Manual;
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        ShowFrequentHeaders();
        // ShowProperties fills the header box, which also raises txtHeader_TextChanged; the
        // explicit ShowFrequentHeaderHelp call at the end covers the case where the text did not
        // change.
        ShowProperties();
        if (!AllowColumns)
        {
            ctlValue.HideListOption();
            ctlValue.LoadColumnNames(MetaDataset);
        }
        else
        {
            ctlValue.HideFilterOption();
            ctlValue.SetListValues(ColumnNames);
        }
        SetAvailabilityOfControls();
        ShowFrequentHeaderHelp();
    }

    private void ShowProperties()
    {
        // Item is required here; the static ShowDialog always assigns it.
        Header = Item!.Header;
        Value = Item!.Value;
        SetAvailabilityOfControls();
    }

    private bool Validate()
    {
        // The header is checked before the value, and the first failure stops validation.
        if (!txtHeader.ValidateInput(LocalizeText("HTTP request header:"), false, null, false))
            return false;
        if (!ctlValue.ValidateValue(LocalizeText("Value:"), null))
            return false;
        return true;
    }

    private bool Apply()
    {
        if (!Validate())
            return false;
        // Header returns the trimmed text, so surrounding spaces are never stored.
        Item!.Header = Header;
        Item!.Value = Value;
        return true;
    }

    private void SetAvailabilityOfControls()
    {
        // The frequent-value list and its button appear only for plain-text values, because
        // SetFrequentValue writes only into plain text.
        WpfUtil.SetVisibility(Value.Type == TypifiedTextType.PlainText, tbValues, lstValues, btnPopulateValue);
        WpfUtil.EnableControls(lstHeaders.SelectedItem != null, btnPopulateHeader);
        WpfUtil.EnableControls(lstValues.SelectedItem != null, btnPopulateValue);
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        if (Apply())
        {
            // Setting DialogResult closes the modal window; when Apply fails the dialog stays open
            // for correction.
            DialogResult = true;
        }
    }
    private void txtHeader_TextChanged(object sender, TextChangedEventArgs e)
    {
        ShowFrequentHeaderHelp();
    }
    private void btnClear_Click(object sender, RoutedEventArgs e)
    {
        // Clearing only resets the controls; Item keeps its old data unless OK is pressed
        // afterwards.
        txtHeader.Clear();
        ctlValue.ResetValue();
    }

    private void ctlValue_TypeOrValueChanged(object? sender, EventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void lstHeaders_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        SetAvailabilityOfControls();
        ShowFrequentValues();
    }

    private void lstHeaders_ItemDoubleClick(object sender, CSContracts.ObjectEventArgs e)
    {
        SetFrequentHeader();
    }

    private void lstHeaders_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            SetFrequentHeader();
    }

    private void lstValues_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void lstValues_ItemDoubleClick(object sender, CSContracts.ObjectEventArgs e)
    {
        SetFrequentValue();
    }

    private void lstValues_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            SetFrequentValue();
    }

    private void btnPopulateHeader_Click(object sender, RoutedEventArgs e)
    {
        SetFrequentHeader();
    }

    private void btnPopulateValue_Click(object sender, RoutedEventArgs e)
    {
        SetFrequentValue();
    }

    private void lnkHelp_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.OpenTarget((string)tbHelpUrl.Tag, null);
    }

    private string Header
    {
        // For example, " Accept " is read as "Accept".
        get { return txtHeader.Text.Trim(); }
        set { txtHeader.Text = value; }
    }

    private TypifiedText Value
    {
        get { return ctlValue.TypifiedText; }
        // Uses MetaDataset so that column-based values can be shown against the dataset's columns.
        set { ctlValue.SetValueWithColumns(value, MetaDataset); }
    }
    private void ShowFrequentHeaders()
    {
        if (FrequentHeaders != null)
        {
            lstHeaders.ItemsSource = FrequentHeaders.Select(b => b.Name);
        }
    }
    private void ShowFrequentValues()
    {
        if (lstHeaders.SelectedItem != null && FrequentHeaders != null)
        {
            // This lookup compares names exactly; SingleOrDefault throws if two frequent headers
            // share the selected name.
            var frequentHeader = FrequentHeaders.SingleOrDefault(obj => obj.Name == lstHeaders.GetSelectedItemText());
            if (frequentHeader != null)
            {
                lstValues.ItemsSource = frequentHeader.Values;
            }
            return;
        }
        lstValues.ItemsSource = null;
    }
    private void SetFrequentHeader()
    {
        if (lstHeaders.SelectedItem != null)
        {
            txtHeader.Text = lstHeaders.GetSelectedItemText();
        }
    }
    private void SetFrequentValue()
    {
        if (lstValues.SelectedItem != null && Value.Type == TypifiedTextType.PlainText)
        {
            // Picking a value also copies the selected header name, so the header and value are
            // set as a pair.
            SetFrequentHeader();
            // Sets the text on the object returned by ctlValue.TypifiedText; ReloadValue then
            // makes the editor display it.
            Value.Value = lstValues.GetSelectedItemText();
            ctlValue.ReloadValue();
        }
    }
    private void ShowFrequentHeaderHelp()
    {
        if (FrequentHeaders != null)
        {
            // This match ignores case, so typing "content-type" finds "Content-Type".
            var frequentHeader = FrequentHeaders.SingleOrDefault(obj => StringUtil.AreStringsEqualCaseInsensitive(obj.Name, Header));
            if (frequentHeader != null)
            {
                // The link shows the header's listed spelling, while Tag keeps the URL that
                // lnkHelp_Click opens.
                tbHelpUrl.Text = frequentHeader.Name;
                tbHelpUrl.Tag = frequentHeader.HelpUrl;
            }
            WpfUtil.SetVisibility(frequentHeader != null, tbHelp);
            return;
        }
        WpfUtil.SetVisibility(false, tbHelp);
    }

    public static bool ShowDialog(HttpHeader item, bool allowColumns, IEnumerable<string> columnNames, MetaDataset metaDataset, FrequentHeader[] frequentHeaders, Window? owner = null)
    {
        var dialog = new HttpHeaderDialog { Item = item, AllowColumns = allowColumns, ColumnNames = columnNames, MetaDataset = metaDataset, FrequentHeaders = frequentHeaders, Owner = owner };
        // Returns true only when OK passed validation and the item was updated.
        return (bool)dialog.ShowDialog()!;
    }
}
