/*
 * Editor for an HTTP success response: the response code, whether there is a body, the body's
 * column, type and charset, and the headers. LoadState copies the response into controls and then
 * calls ShowHide. CollectChanges records differences and SaveState writes them back. Both follow
 * the same nesting: body fields count only when the response has a body, and the body type and
 * charset count only when the body type is in use. ShowHide applies that nesting to visibility,
 * and the two check handlers rerun it when a toggle changes. The headers editor is given frequent
 * response headers in the constructor and the action container through SetActionContainer.
 */
namespace Views;

using System.Linq;
using System.Windows;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.WebRequests;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Interaction logic for Success.xaml
/// </summary>
internal sealed partial class HttpResponseSuccess
{
    public HttpResponseSuccess(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess commandSuccess) : base(commandSuccess)
    {
        InitializeComponent();

        HeadersEditor.FrequentHeaders = WebRequestFrequentValues.GetFequentResponseHeaders();
    }

    public new Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess GetResponse() => (Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess)base.GetResponse();

    public override void LoadState()
    {
        CmbResponseCode = GetResponse().ResponseCode;
        RxbHasBody = GetResponse().HasBody;
        // The column list comes from the known column names of the first input together with the
        // stored name, and the stored name is selected.
        ColumnNameSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(GetFirstInput(), GetResponse().ColumnName), GetResponse().ColumnName, false);
        ChkUseBodyType = GetResponse().UseBodyType;
        CmbBodyType = GetResponse().BodyType;
        // Charset and headers are cloned so that editing them does not change the response before
        // SaveState.
        CtlCharset = GetResponse().CharsetDefinition.Clone();
        ICHeaders = GetResponse().Headers.Clone();
        ShowHide();
    }

    public override void CollectChanges(NamedItemCollection changes)
    {
        if (CmbResponseCode != GetResponse().ResponseCode)
        {
            changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.ResponseCode), GetResponse().ResponseCode, CmbResponseCode);
        }

        if (RxbHasBody != GetResponse().HasBody)
        {
            changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.HasBody), GetResponse().HasBody, RxbHasBody);
        }

        // Without a body, the body fields are not compared, matching SaveState, which leaves them
        // unchanged in that case.
        if (RxbHasBody)
        {
            if (CmbHttpResponseColName != GetResponse().ColumnName)
            {
                changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.ColumnName), GetResponse().ColumnName, CmbHttpResponseColName);
            }

            if (ChkUseBodyType != GetResponse().UseBodyType)
            {
                changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.UseBodyType), GetResponse().UseBodyType, ChkUseBodyType);
            }

            if (ChkUseBodyType && CmbBodyType != GetResponse().BodyType)
            {
                changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.BodyType), GetResponse().BodyType, CmbBodyType);
            }

            if (ChkUseBodyType && !CtlCharset.Equals(GetResponse().CharsetDefinition))
            {
                changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.CharsetDefinition), GetResponse().CharsetDefinition, CtlCharset);
            }
        }

        // SequenceEqual compares in order, so the same headers in a different order are recorded
        // as a change.
        if (ICHeaders != null && !ICHeaders.SequenceEqual(GetResponse().Headers, new HttpHeaderComparer()))
        {
            changes.AddItem(GetResponse(), nameof(Morph.CSContracts.Actions.HttpResponse.HttpResponseSuccess.Headers), GetResponse().Headers, ICHeaders);
        }
    }

    public override void SaveState()
    {
        GetResponse().ResponseCode = CmbResponseCode;
        GetResponse().HasBody = RxbHasBody;

        // When there is no body, the stored column name, body-type flag, body type and charset
        // keep their previous values.
        if (RxbHasBody)
        {
            GetResponse().ColumnName = CmbHttpResponseColName;
            GetResponse().UseBodyType = ChkUseBodyType;
            if (ChkUseBodyType)
            {
                GetResponse().BodyType = CmbBodyType;
                GetResponse().CharsetDefinition = CtlCharset;
            }
        }

        GetResponse().Headers = ICHeaders;
    }

    public override void SetActionContainer(ActionContainer container)
    {
        base.SetActionContainer(container);
        HeadersEditor.Container = container;
    }

    private void ShowHide()
    {
        // The first-input hint appears only when a body is expected and the action's first input
        // is not calculated.
        WpfUtil.SetVisibility(RxbHasBody && !Action.IsFirstInputCalculated, FirstInputHintPanel);
        WpfUtil.SetVisibility(RxbHasBody, ColumnLabel, ColumnNameSelector, UseBodyTypeToggle);
        WpfUtil.SetVisibility(RxbHasBody && ChkUseBodyType, BodyTypeBox, CharsetEditor);
    }

    private void ChkUseHttpBody_Checked(object sender, RoutedEventArgs e)
    {
        ShowHide();
    }

    private void ChkHasBody_Checked(object sender, RoutedEventArgs e)
    {
        ShowHide();
    }

    private HttpResponseCode CmbResponseCode
    {
        get => ResponseCodeBox.SelectedEnumValue<HttpResponseCode>();
        // Only Ok and Created are offered as success codes (the two the built response reads and the engine sends).
        set => ResponseCodeBox.InitializeInclude(value, new[] { HttpResponseCode.Ok, HttpResponseCode.Created });
    }

    private bool RxbHasBody
    {
        // The toggle is inverted: checked means no body, so a checked toggle reads as false here,
        // and saving true unchecks it.
        get => !HasBodyToggle.IsChecked.Value;
        set => HasBodyToggle.IsChecked = !value;
    }

    /// <summary>
    /// Read-only; the list and selection are set in LoadState through LoadItemsFromStrings.
    /// </summary>
    private string CmbHttpResponseColName => ColumnNameSelector.SelectedValue;

    private bool ChkUseBodyType
    {
        get => UseBodyTypeToggle.IsChecked.Value;
        set => UseBodyTypeToggle.IsChecked = value;
    }

    private HttpResponseBodyType CmbBodyType
    {
        get => (BodyTypeBox.SelectedEnumValue<HttpResponseBodyType>());
        set => BodyTypeBox.Initialize(value, null);
    }

    private CharsetDefinition CtlCharset
    {
        get => CharsetEditor.CharsetDefinition;
        set => CharsetEditor.CharsetDefinition = value;
    }

    /// <summary>
    /// Gets or sets the headers of a command
    /// </summary>
    private HttpHeaderCollection ICHeaders
    {
        get => HeadersEditor.Items;
        set => HeadersEditor.Items = value;
    }
}
