/*
 * Lets the user edit a delete-fields command: an item path, a mode, and, in Selected mode, the
 * field names to delete. In Selected mode it fetches the item's field names asynchronously and
 * fills a multi-select list. Fetches start from ShowProperties, from a change to Selected mode,
 * and from item-path edits, which go through a 400 ms latch. A one-slot semaphore lets only one
 * fetch run at a time. _lastFetchedItem skips a second fetch for the same item. The cancellation
 * source is replaced whenever pending fetches must be dropped. Fetch errors are shown through
 * LastFetchError.
 */
using System.Threading;
using Microsoft.FSharp.Control;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands;

partial class CatalogCommandDeleteFieldsControl
{
    /// <summary>
    /// Built with FetchFieldNames and a 400 ms span. Item-path edits raise it instead of calling
    /// the fetch directly.
    /// </summary>
    private readonly EventLatch _fetchFieldNamesLatch;
    private string _lastFetchError = string.Empty;
    /// <summary>
    /// Replaced rather than reset after each Cancel, because a cancelled source stays cancelled and
    /// every later fetch would stop at once.
    /// </summary>
    private CancellationTokenSource _fetchFieldNamesCts = new();
    /// <summary>
    /// Initial and maximum count of 1, so fetches run one after another.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Name of the item whose fields fill the list. Empty means none, which forces the next fetch
    /// to run.
    /// </summary>
    private string _lastFetchedItem = string.Empty;
    
    public CatalogCommandDeleteFieldsControl(CatalogCommandDeleteFields command)
        : base(command)
    {
        this._fetchFieldNamesLatch = new EventLatch(this.FetchFieldNames, TimeSpan.FromMilliseconds(400));
        
        InitializeComponent();

        // Mode casts SelectedIndex straight to the enum, so the option order here must match the
        // enum's numeric values.
        this.rsDeleteMode.SetEnumOptionsExcept<CatalogCommandDeleteFieldsMode>(null);
    }

    public CatalogCommandDeleteFields CastedCommand => (CatalogCommandDeleteFields)base.GetCommand();

    /// <summary>
    /// The fetch result is ignored here. Failures reach the user only through LastFetchError.
    /// </summary>
    public override async void ShowProperties()
    {
        this.ItemPath = this.CastedCommand.ItemPath.Clone();
        this.Mode = this.CastedCommand.Mode;
        this.SetControlsVisibility();

        if (this.Mode == CatalogCommandDeleteFieldsMode.Selected)
        {
            await this.FetchFieldNames(this._fetchFieldNamesCts.Token);
        }
    }
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!this.ItemPath.Equals(this.CastedCommand.ItemPath))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandDeleteFields.ItemPath), 
                this.CastedCommand.ItemPath, this.ItemPath);
        }
        
        if (this.Mode != this.CastedCommand.Mode)
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandDeleteFields.Mode), 
                this.CastedCommand.Mode, this.Mode);    
        }

        if (!CollectionUtil.AreSetsEqual(this.CastedCommand.FieldNames, this.FieldNames))
        {
            propertyChanges.AddItem(
                nameof(CatalogCommandDeleteFields.FieldNames),
                this.CastedCommand.FieldNames, this.FieldNames);
        }
    }

    private void SetControlsVisibility()
    {
        WpfUtil.SetVisibility(this.Mode == CatalogCommandDeleteFieldsMode.Selected, this.ctlFieldNames);
        // The message label is shown only while the error text is non-empty.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.LastFetchError), this.lblMessage);

        this.GetActionContainer().Resize();
    }

    public override void Apply()
    {
        this.CastedCommand.ItemPath = this.ItemPath;
        this.CastedCommand.FieldNames = this.FieldNames.Clone();
        this.CastedCommand.Mode = this.Mode;
        
        // Cancels any fetch still in flight and installs a fresh source so later fetches are not
        // born cancelled.
        this._fetchFieldNamesCts.Cancel();
        this._fetchFieldNamesCts = new CancellationTokenSource();
    }

    public override void Dispose()
    {
        this.ctlItem.CancelPendingLoad();
        this._fetchFieldNamesCts.Cancel();
        this._fetchFieldNamesCts.Dispose();
    }

    private CatalogAssetDefinition ItemPath
    {
        get => this.ctlItem.Asset;
        set => this.ctlItem.BindAsset(
            value, 
            this.GetFirstInput());
    }

    private CatalogCommandDeleteFieldsMode Mode
    {
        get => (CatalogCommandDeleteFieldsMode)this.rsDeleteMode.SelectedIndex;
        set => this.rsDeleteMode.SelectedIndex = (int)value;
    }

    /// <summary>
    /// Built anew from the list's current selection on every read.
    /// </summary>
    private StringCollection FieldNames => new(this.ctlFieldNames.SelectedItems);

    private string LastFetchError
    {
        get => this._lastFetchError;
        set
        {
            // Repeating the same text changes nothing. Setting null while the text is empty does
            // pass, because "" and null differ; IsNullOrEmpty then keeps the label hidden.
            if (Equals(this._lastFetchError, value)) return;

            this._lastFetchError = value;
            this.lblMessage.Text = value;
            this.SetControlsVisibility();
        }
    }

    /// <summary>
    /// Leaving Selected mode cancels any running fetch and clears _lastFetchedItem, so returning to
    /// Selected refetches even the same item.
    /// </summary>
    private async void RsDeleteMode_OnSelectionChanged(object? sender, StringEventArgs e)
    {
        this.SetControlsVisibility();

        if (this.Mode == CatalogCommandDeleteFieldsMode.Selected)
        {
            await this.FetchFieldNames(this._fetchFieldNamesCts.Token);
        }
        else
        {
            this._fetchFieldNamesCts.Cancel();
            this._fetchFieldNamesCts = new CancellationTokenSource();
            this._lastFetchedItem = string.Empty;
        }
    }

    /// <summary>
    /// Returns true when the list holds, or already held, this item's fields. Returns false for a
    /// blank name, a cancellation or an error.
    /// </summary>
    private async Task<bool> FetchFieldNames(CancellationToken token)
    {
        var itemName = this.ItemPath.SafeGetTextValue(this.Action.Module.Parameters, this.GetFirstInput());
        
        // Checked before waiting and again at 326 inside the semaphore, because another fetch for
        // the same item may finish while this one waits.
        if (string.Equals(this._lastFetchedItem, itemName)) return true;
        
        if (string.IsNullOrWhiteSpace(itemName)) return false;

        try
        {
            // The wait sits outside the inner try, so the finally releases only a slot that was
            // acquired. A cancellation while waiting lands in the catch at 360.
            await this._semaphore.WaitAsync(token);
            
            try
            {
                if (string.Equals(this._lastFetchedItem, itemName))
                {
                    return true;
                }
                
                // Clearing the error first hides a message left from an earlier item.
                this.LastFetchError = null;
                this.ctlFieldNames.ShowProgressIndicator(this.Localize(Properties.Resources.MSGFETCHINGFIELDNAMESFORTREEITEM_ACTNCOMMANDDELETEFIELDSCONTROL_FETCHFIELDNAMES));

                var result = await CatalogOperations.GetItemResultAsync(itemName, token);
                
                // On error the last item is cleared, so a retry with the same name fetches again.
                if (result.IsError)
                {
                    this.LastFetchError =
                        $"{this.Localize(Properties.Resources.ERRFECTHINGFIELDNAMESFORTREEITEM_ACTNCOMMANDDELETEFIELDSCONTROL_FETCHFIELDNAMES)}: {result.ErrorValue?.Message}";
                    this._lastFetchedItem = string.Empty;
                    return false;
                }

                if (result.IsOk)
                {
                    var catalogItem = result.ResultValue as CatalogItem;
                    // A result that is not a CatalogItem yields an empty field list. The list is
                    // initialised with all names and the command's saved field names.
                    var fieldNames = catalogItem?.Fields.FieldNames.ToArray() ?? [];
                    this.ctlFieldNames.Initialize(fieldNames, this.CastedCommand.FieldNames.ToArray(), true);
                }

                this._lastFetchedItem = itemName;
                return true;
            }
            finally
            {
                // Runs on every exit after the slot is taken, including the early return at 328.
                this.ctlFieldNames.HideProgressIndicator();
                this._semaphore.Release();
            }
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception e)
        {
            this.LastFetchError =
                $"{this.Localize(Properties.Resources.ERRFECTHINGFIELDNAMESFORTREEITEM_ACTNCOMMANDDELETEFIELDSCONTROL_FETCHFIELDNAMES)}: {e.Message}";
            return false;
        }
    }

    private void ctlItem_ValueOrTypeChanged(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(
                this.ItemPath.SafeGetTextValue(this.Action.Module.Parameters, this.GetFirstInput())))
        {
            return;
        }
        
        var mode = this.Mode;
        if (mode == CatalogCommandDeleteFieldsMode.All)
        {
            return;
        }
    
        // The token is read now. If the source is replaced before the latch fires, this raise
        // still carries the old, cancelled token.
        this._fetchFieldNamesLatch.Raise(null, this._fetchFieldNamesCts.Token);
    }
}
