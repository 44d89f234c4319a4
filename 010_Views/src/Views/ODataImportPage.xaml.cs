/*
 * Backs a page where the user picks an OData entity name for an import command, with the list
 * fetched through a driver built from the current connector. Attaching copies the command's entity
 * name into the editor and rebuilds the driver. Loading the page writes the editor's value back
 * into the command. The pick action stays enabled only while a connector exists.
 */
using System;
using System.Linq;

namespace Views;

internal sealed partial class ODataImportPage : ImportODataPageBase
{
    private Morph.DataDrivers.OData.ODataDriver driver = null;
    private Microsoft.FSharp.Core.FSharpChoice<Morph.CSContracts.DataConnectors.MicrosoftODataConnector,
        Morph.CSContracts.DataConnectors.WebLocationDataConnector> connector = null;

    private System.Threading.CancellationTokenSource cancellationSource = null;

    public ODataImportPage(Morph.CSContracts.Commands.ImportODataCommandEntityAttributes attributes)
        : base(attributes)
    {
        InitializeComponent();
        entityEditor.HideListOption();
        entityEditor.SetParameterKind(HelperKind.Pick);
        entityEditor.SetPattern(ResourceStrings.ResolveString(548568065));
        entityEditor.SetDataLoader(LoadEntitiesAsync);
        entityEditor.SetPickAction(CancelLoading);
    }

    public Morph.CSContracts.Commands.ImportODataCommandEntityAttributes GetAttributes() => (Morph.CSContracts.Commands.
        ImportODataCommandEntityAttributes)GetImportCommand();

    public override void OnPageAttached()
    {
        SetEntityName(GetAttributes().EntityName.Clone());
        // Rebuilds the connector and driver first, so OnDataChanged sees the current connector
        // when it enables picking.
        OnPageUnloaded();
        OnDataChanged();
    }

    public override void ApplyImportContext(NamedItemCollection changes)
    {
        // A change is recorded only when the edited name differs from the name stored in the
        // command.
        if (!GetEntityName().Equals(GetAttributes().EntityName))
        {
            changes.AddItem(GetAttributes(), ResourceStrings.ResolveString(548568100), GetAttributes().EntityName, GetEntityName());
        }
    }

    public override void OnPageLoaded()
    {
        GetAttributes().EntityName = GetEntityName();
    }

    public override void OnDataChanged()
    {
        entityEditor.SetPickEnabled(connector != null);
    }

    public override void OnPageUnloaded()
    {
        try
        {
            driver = null;
            // The factory may return null, leaving driver null so loading returns neither a list
            // nor an error; an exception from the factory or the driver constructor also leaves
            // driver null.
            connector = GetConnectorFactory()();

            if (connector != null)
            {
                driver = new(connector);
            }
        }
        catch (Exception)
        {
            driver = null;
        }
    }

    private async System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, Exception>> LoadEntitiesAsync()
    {
        try
        {
            if (driver is not null)
            {
                // Cancels any load still running before the source is replaced, so an earlier
                // request stops when a new one starts.
                CancelLoading();
                cancellationSource = new System.Threading.CancellationTokenSource();

                var entities = (await driver.ImportEntities(cancellationSource.Token))!.OrderBy(name => name).ToList();

                // An empty result is reported as an error instead of an empty list.
                if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(entities))
                {
                    throw new Exception(ResourceStrings.ResolveString(548568164));
                }

                return new(entities, null);
            }

            return new(null, null);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            return new(null, ex);
        }

        // Reached only after cancellation, which yields neither entities nor an error.
        return new(null, null);
    }

    private void CancelLoading()
    {
        cancellationSource?.Cancel();
    }

    private Morph.CSContracts.TypifiedText GetEntityName() => entityEditor.TypifiedText;

    private void SetEntityName(Morph.CSContracts.TypifiedText name) => entityEditor.SetValueWithColumns(name, InputDataset);
}
