/*
 * Lets the user browse a catalog of directories and items in a list, one directory at a time, with
 * back, up, refresh and select commands. Each navigation method sets the current directory and
 * then calls ReloadAsync, which lists that directory's children through CatalogOperations and
 * shows directories first and items after. A stack of directory ids holds the back history. One
 * shared CancellationTokenSource is cancelled and replaced before each load. Commands are
 * registered with a ShortcutManager on load and cleared on unload, and their enabled state is
 * queried again after each reload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.AddData;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.Wpf.Common.Utils;

// ReSharper disable once CheckNamespace

namespace Views;

/// <summary>
///     Interaction logic for TelvoTrabaseTreeUserControl.xaml
/// </summary>
internal sealed partial class TelvoTrabaseTreeUserControl
{
    /// <summary>
    /// Children of the current directory from the last reload, split by type; both are replaced
    /// with empty lists at the start of every reload.
    /// </summary>
    private List<CatalogDirectory> directories;
    private List<CatalogItem> items;
    /// <summary>
    /// Token source for the running load; each new load cancels the previous one and replaces it.
    /// </summary>
    private CancellationTokenSource cts;
    /// <summary>
    /// Null is the top level, which GoUpAsync reaches when the current directory has no parent.
    /// </summary>
    private CatalogDirectory currentDirectory;
    public ShortcutManager commandHost = new ShortcutManager();
    /// <summary>
    /// Back history of directory ids, where a null entry means the top level. Example: at the top,
    /// opening A pushes null and then opening B pushes A's id; Back pops A and loads it, and a
    /// second Back pops null and returns to the top.
    /// </summary>
    private readonly Stack<Guid?> directoryIdStack = new Stack<Guid?>();

    #region Constructors

    /// <summary>
    ///     Constructor
    /// </summary>
    public TelvoTrabaseTreeUserControl()
    {
        InitializeComponent();


        // The error panel's button retries by reloading the current directory.
        errorPanel.AddRowButton("Add_Data_Browse_Morph_Database", 75,
            10, HorizontalAlignment.Center, OnRetryClicked);



        // A new style is built on ListBoxItemStyle1 so the double-click setter can be added while
        // keeping that resource's setters.
        itemsList.ItemContainerStyle = new Style(typeof(ListBoxItem))
        {
            BasedOn = (Style)FindResource("ListBoxItemStyle1")
        };

        // A double-click opens a directory or, for an item, raises ItemChosen with its id; the
        // event is marked handled in every case.
        itemsList.ItemContainerStyle.Setters.Add(new EventSetter(MouseDoubleClickEvent,
            new MouseButtonEventHandler(async (_, e) =>
            {
                if (itemsList.SelectedItem is AssetListItem item)
                {
                    if (item.Asset is CatalogDirectory dir)
                    {
                        // Entering a directory this way pushes the one being left onto the back
                        // history.
                        await NavigateToDirectoryAsync(dir);
                    }
                    else if (item.Asset is CatalogItem asset)
                    {
                        RaiseItemChosen(asset.Id);
                    }
                }

                e.Handled = true;
            })));
    }

    #endregion Constructors
    #region Event Handlers

    /// <summary>
    ///     Handle the loaded event of the UserControl.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event being handled.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Commands are registered again on every load because unloading clears them.
        SetupCommands();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        commandHost.Clear3();
    }

    private async void OnRetryClicked(object sender, RoutedEventArgs e)
    {
        await ReloadAsync();
    }
    #endregion Event Handlers
    //----------------------------------------------------------------------------------------------
    #region Additional Methods

    private void SetupCommands()
    {
        commandHost.Reset();
        // Back is the only command bound to a key gesture (Backspace); the other three are tied
        // only to their buttons.
        commandHost.Register(ResourceStrings.ResolveString(548666098), backButton, new KeyGesture(Key.Back));
        commandHost.Register(ResourceStrings.ResolveString(548666081), upButton, null);
        commandHost.Register(ResourceStrings.ResolveString(548666002), refreshButton, null);
        commandHost.Register(ResourceStrings.ResolveString(548665989), selectButton, null);
        // The host window is attached after registration; OnCanExecute then answers enable
        // queries, and the triggered handler dispatches by the command's resolved name.
        commandHost.SetHostElement(Window.GetWindow(this));
        commandHost.AddDiagramRequestedHandler(OnCanExecute);
        commandHost.AddTriggeredHandler(async (_, e) =>
        {
            var name = e.GetName();
            if (name == ResourceStrings.ResolveString(548666098))
            {
                await GoBackAsync();
            }
            else if (name == ResourceStrings.ResolveString(548666081))
            {
                await GoUpAsync();
            }
            else if (name == ResourceStrings.ResolveString(548666002))
            {
                if (assetSelector.TryBrowse())
                {
                    await NavigateToDirectoryAsync(assetSelector.GetDirectory());
                }
            }
            else if (name == ResourceStrings.ResolveString(548665989))
            {
                await ReloadAsync();
            }
        });
        // Queries the enabled state once so the buttons match the state at load time.
        RefreshCommands();
    }

    public void RefreshCommands()
    {
        commandHost.RequestAll();
    }

    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    private void OnCanExecute(object sender, StatusEventArgs e)
    {
        // Any command not matched here, including the fourth registered one, is always enabled.
        var name = e.GetMessage();
        if (name == ResourceStrings.ResolveString(548666098))
        {
            e.SetIsHandled(CanGoBack());
        }
        else if (name == ResourceStrings.ResolveString(548666081))
        {
            e.SetIsHandled(CanGoUp());
        }
        else if (name == ResourceStrings.ResolveString(548666002))
        {
            e.SetIsHandled(CanRefresh());
        }
        else
        {
            e.SetIsHandled(true);
        }
    }

    public bool CanGoUp()
    {
        // Up works from any directory but not from the top level, and never while an error is
        // shown.
        return !HasError() && GetCurrentDirectory() != null;
    }

    public async Task GoUpAsync()
    {
        if (!CanGoUp())
        {
            return;
        }

        // A directory with no parent leads to the top level, which needs no fetch.
        if (GetCurrentDirectory().ParentId == null)
        {
            await NavigateToIdAsync(null);
        }
        else
        {
            await NavigateToIdAsync(GetCurrentDirectory().ParentId.Value);
        }
    }

    public bool CanRefresh()
    {
        return !HasError();
    }

    public async Task NavigateToIdAsync(Guid? id)
    {
        // Only a real id needs a fetch; the previous load is cancelled first, and the new token
        // source is stored so a later CancelLoad can stop this fetch.
        if (id.HasValue)
        {
            // Cancel any current processing
            CancelLoad();

            // Create new cancel
            cts = new CancellationTokenSource();

            var directory = await CatalogOperations.GetDirectoryAsync(id.Value, Window.GetWindow(this),
                OnLoadStarted, null, OnLoadCompleted, cts);
            // Goes through NavigateToDirectoryAsync, so Up also records the directory being left
            // in the back history.
            await NavigateToDirectoryAsync(directory);
        }
        else
        {
            await NavigateToDirectoryAsync(null);
        }
    }

    public async Task NavigateToDirectoryAsync(CatalogDirectory directory)
    {
        // The id is pushed before switching, and it is null when leaving the top level.
        directoryIdStack.Push(GetCurrentDirectory()?.Id);
        SetCurrentDirectory(directory);
        await ReloadAsync();
    }

    public bool CanGoBack()
    {
        // Back is enabled whenever the history is non-empty, even when its top entry is the null
        // top-level marker.
        return !HasError() && !CollectionUtil.IsEnumerableNullOrEmpty(directoryIdStack);
    }

    public async Task GoBackAsync()
    {
        if (!CanGoBack())
        {
            return;
        }

        // Back pops without pushing, so each Back shortens the history by one.
        var id = directoryIdStack.Pop();
        CatalogDirectory db = null;
        if (id != null)
        {
            // Cancel any current processing
            CancelLoad();

            // Create new cancel
            cts = new CancellationTokenSource();

            db = await CatalogOperations.GetDirectoryAsync(id.Value, Window.GetWindow(this),
                OnLoadStarted, null, OnLoadCompleted, cts);
        }

        // A null id leaves db null, which returns to the top level.
        SetCurrentDirectory(db);
        await ReloadAsync();
    }
    /// <summary>
    ///     Refresh data table
    /// </summary>
    /// <returns></returns>
    public async Task ReloadAsync()
    {
        // Stops any earlier load before the lists and the error state are reset.
        CancelLoad();
        assetSelector.SetDirectory(GetCurrentDirectory());

        directories = new List<CatalogDirectory>();
        items = new List<CatalogItem>();
        itemsList.Items.Clear();
        // Clearing the error here re-enables the commands, since HasError reads the panel's
        // message.
        errorPanel.SetError(null, null, string.Empty);


        // Get assets
        WpfUtil.SetVisibility(false, errorPanel);
        // A fresh token source for this listing; failures other than cancellation reach
        // OnLoadFailed.
        cts = new CancellationTokenSource();
        var childAssets = await CatalogOperations.ListRecordsAsync(GetCurrentDirectoryId(), Window.GetWindow(this),
            OnLoadStarted,
            OnLoadCompleted,
            OnLoadFailed,
            cts.Token);

        // Break into sections
        if (childAssets != null)
        {
            directories = childAssets.OfType<CatalogDirectory>().ToList();
            // Every entry that is not a directory is cast to CatalogItem.
            items = childAssets.Where((b) => { return b is not CatalogDirectory; }).Cast<CatalogItem>().ToList();


            // Filter items?
            if (GetResultTypes().Length > 0)
            {
                // An empty result-type array means no filtering; otherwise items whose ResultType
                // is not in it are dropped, while directories are always kept.
                items = items.Where(IsResultTypeIncluded).ToList();
            }

            //
            // Update UI
            //
            itemsList.Items.Clear();

            // Directories go first..
            foreach (var dbase in directories)
            {
                var item = new AssetListItem(dbase);
                itemsList.Items.Add(item);
            }


            // then items
            foreach (var asset in items)
            {
                itemsList.Items.Add(new AssetListItem(asset));
            }

        }

        // Queries the commands again, since Back, Up and Refresh depend on the new directory and
        // on any error.
        RefreshCommands();
    }

    /// <summary>
    ///     Cancel any in progress queries
    /// </summary>
    public void CancelLoad()
    {
        // Does nothing before the first load.
        cts?.Cancel();
    }

    private bool HasError()
    {
        // The error panel's message is the single error flag used by CanGoBack, CanGoUp and
        // CanRefresh.
        return errorPanel.HasMessage();
    }

    public CatalogItem GetSelectedItem()
    {
        if (itemsList.SelectedItem is AssetListItem item)
        {
            // A directory yields null, so only items count as a selection.
            return item.Asset as CatalogItem;
        }

        return null;
    }

    public void ClearSelection()
    {
        itemsList.SelectedItem = null;
    }

    public CatalogDirectory GetCurrentDirectory()
    {
        return currentDirectory;
    }

    public void SetCurrentDirectory(CatalogDirectory value)
    {
        currentDirectory = value;
    }

    public Guid? GetCurrentDirectoryId()
    {
        return GetCurrentDirectory()?.Id;
    }

    public void OnLoadStarted()
    {
        WpfUtil.SetVisibility(false, itemsList);
        // The list is hidden while loading, and 200 is passed as the indicator's delay.
        loadingIndicator.ShowAfterDelay(string.Empty, 200, null, null);
    }

    public void OnLoadCompleted()
    {
        loadingIndicator.Hide(true);
        WpfUtil.SetVisibility(true, itemsList);
    }

    public void ShowProgress()
    {
        loadingIndicator.Hide(true);
    }

    public void HideProgress()
    {
        loadingIndicator.CancelPending();
    }
    #endregion Additional Methods
}
