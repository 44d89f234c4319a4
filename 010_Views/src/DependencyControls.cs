/*
 * Two abstract WPF base views that subclasses fill in. FilterPanelControl builds a scrolling
 * three-column grid from a FiltersPanel that a subclass supplies. Each filter row has a select
 * tile, an optional reset button and a remove button, and the grid always ends with an add button.
 * Its click handlers call the subclass's ResetFilterState and then act on the panel by filter Id,
 * but none of them rebuilds the rows, so BuildFilterRows must run again before a change shows.
 * ContentHostControl lists grouped ModelDependency items in a scrolling vertical stack, with group
 * headers, an open button per item and a row for each action. Opening an item is left to the
 * subclass, while clicking an action navigates the global work area.
 */
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.Filters;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Views;

internal abstract class FilterPanelControl: UserControl
{
    /// <summary>
    /// Keeps its three column definitions for the control's lifetime, while rows and children are
    /// rebuilt on each BuildFilterRows call.
    /// </summary>
    private readonly Grid MainGrid;

    public FilterPanelControl()
    {
        MainGrid = new Grid();
        // Column 0 stretches for the filter tile, and the two auto columns size to the 16-by-16
        // reset and remove buttons; full-width rows span all three.
        MainGrid.AddGridColumns(new(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto);
        Content = ControlFactory.CreateContentScroller(
            MainGrid,
            true,
            null,
            ScrollBarVisibility.Disabled,
            ScrollBarVisibility.Auto,
            null);
    }

    /// <summary>
    /// May return null, and every member checks that before using it. The later calls use `!`, so
    /// an implementation must return the same panel on repeated calls.
    /// </summary>
    protected abstract Morph.Filters.FiltersPanel? GetFiltersPanel();

    public void BuildFilterRows()
    {
        // Clears the previous build first, so repeated calls replace the rows instead of stacking
        // duplicates.
        ClearFilterRows();

        // With no panel the grid stays empty, without even the add button.
        if (GetFiltersPanel() is null)
        {
            return;
        }

        if (GetFiltersPanel()!.HasFilters)
        {
            foreach (FilterColumn filterInfo in GetFiltersPanel()!.GetFilterInfos())
            {
                MainGrid.AddGridRow();

                var filterButton = ControlFactory.CreateImageTile(
                    ResourceLoader.GetImage("filter_16.ico"),
                    filterInfo.DisplayName,
                    filterInfo.GetFilterValue(),
                    null,
                    null,
                    new Thickness(0, 2, 0, 2),
                    new Thickness(5),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    filterInfo,
                    this.OnFilterSelect);

                filterButton.AddToGrid(MainGrid, 0, -1);

                // Only enabled filters get a reset button. A disabled filter instead gets a greyed
                // description, and the remove button is added in both cases.
                if (filterInfo.GetIsEnabled())
                {
                    var resetImage = ControlFactory.CreateImageButton(
                        ResourceLoader.GetImage("reset_16.ico"),
                        "TOTAL_01082",
                        null,
                        null,
                        16,
                        16,
                        null,
                        null,
                        null,
                        true,
                        HorizontalAlignment.Center,
                        VerticalAlignment.Center,
                        null,
                        filterInfo,
                        this.OnFilterReset);
                    
                    resetImage.AddToGrid(MainGrid, 1, -1);
                }
                else
                {
                    filterButton.SetDescriptionBrush(EllipsisTextBlock.GetDisabledForeground());
                }

                var removeImage = ControlFactory.CreateImageButton(
                    ResourceLoader.GetImage("cancel_16.png"),
                    "TOTAL_01083",
                    null,
                    null,
                    16,
                    16,
                    null,
                    null,
                    null,
                    true,
                    HorizontalAlignment.Center,
                    VerticalAlignment.Center,
                    null,
                    filterInfo,
                    this.OnFilterRemove);
                
                removeImage.AddToGrid(MainGrid, 2, -1);
            }
        }
        else
        {
            // With no filters, a single message row spans all three columns in place of the filter
            // rows.
            MainGrid.AddGridRow();

            var LabelControl = ControlFactory.CreateTextBlock(
                "TOTAL_01089",
                new Thickness(10),
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                true,
                false,
                false,
                null,
                null);
            LabelControl.AddToGrid(MainGrid, 0, -1, 3);
        }
        
        // The add row is appended last in both branches, so it always sits below the filters or
        // the message.
        MainGrid.AddGridRow();

        var addImage = ControlFactory.CreateImageTextButton(
            "TOTAL_01082",
            ResourceLoader.GetImage("plus_16.ico"),
            null,
            25,
            16,
            16,
            new Thickness(5),
            new Thickness(5, 0, 5, 0),
            HorizontalAlignment.Center,
            VerticalAlignment.Center,
            ResourceStrings.ResolveString(548643164),
            Orientation.Horizontal,
            null,
            this.OnFilterAdd);

        addImage.AddToGrid(MainGrid, 0, -1, 3);
    }

    /// <summary>
    /// Column definitions are left alone, so the three-column layout survives a clear.
    /// </summary>
    public void ClearFilterRows()
    {
        MainGrid.Children.Clear();
        MainGrid.RowDefinitions.Clear();
    }

    /// <summary>
    /// Unlike the other handlers it does not call the panel at all; it resets the state and then
    /// awaits the subclass refresh, in that order.
    /// </summary>
    private async void OnFilterAdd(object sender, RoutedEventArgs args)
    {
        if (GetFiltersPanel() is null)
        {
            return;
        }
        
        ResetFilterState();
        await RefreshAsync();
    }

    private void OnFilterReset(object sender, RoutedEventArgs args)
    {
        if (GetFiltersPanel() is null)
        {
            return;
        }
        
        // Subclass state is reset before the panel is told to change; the row view itself is not
        // rebuilt here.
        ResetFilterState();

        // Tag holds the FilterColumn that BuildFilterRows passed to the factory for this button. A
        // sender of another type makes the cast throw.
        var filterInfo = (FilterColumn)((ImageButton)sender).Tag;
        
        GetFiltersPanel()!.ResetFilter(filterInfo.Id);
    }

    private void OnFilterRemove(object sender, RoutedEventArgs args)
    {
        if (GetFiltersPanel() is null)
        {
            return;
        }
        
        ResetFilterState();

        var filterInfo = (FilterColumn)((ImageButton)sender).Tag;
        
        GetFiltersPanel()!.RemoveFilter(filterInfo.Id);
    }

    private void OnFilterSelect(object sender, RoutedEventArgs args)
    {
        if (GetFiltersPanel() is null)
        {
            return;
        }
        
        ResetFilterState();

        // Selection comes from the filter tile, so the sender is cast to InfoTile rather than
        // ImageButton.
        var filterInfo = (FilterColumn)((InfoTile)sender).Tag;
        
        GetFiltersPanel()!.SelectFilter(filterInfo.Id);
    }

    protected abstract Task RefreshAsync();
    protected abstract void ResetFilterState();
}

/// <summary>
/// Subclasses supply the empty-list message, the open tooltip and the open behaviour, and may
/// override CanOpen, the open icon and whether actions show their location.
/// </summary>
internal abstract class ContentHostControl: UserControl
{
    /// <summary>
    /// The backing field is readonly and set to true, so locations are shown unless a subclass
    /// overrides this property.
    /// </summary>
    protected virtual bool ShowActionLocations => _showActionLocations;
    protected virtual ImageSource OpenImageSource => ResourceLoader.GetImage("open_16.png");

    /// <summary>
    /// By default every open button is enabled; FillItems disables a button when an override
    /// returns false.
    /// </summary>
    protected virtual bool CanOpen(ModelDependency dependency) => true;

    protected abstract string GetOpenToolTip(ModelDependency dependency);
    
    protected abstract void Open(ModelDependency dependency);

    protected abstract string NoItemsMessage
    {
        get;
    }
    
    protected WorkAreaControl GetWorkArea() => Morph.Global.WorkArea;

    private readonly StackPanel ContentPanel;
    private readonly ScrollHost ScrollView;

    public ContentHostControl()
    {
        ContentPanel = ControlFactory.CreateStackPanel(
            Orientation.Vertical,
            new Thickness(10, 0, 10, 0),
            null,
            HorizontalAlignment.Stretch,
            VerticalAlignment.Stretch);
        
        ScrollView = ControlFactory.CreateContentScroller(
            ContentPanel,
            false,
            null,
            ScrollBarVisibility.Disabled,
            ScrollBarVisibility.Auto,
            null);
        Content = ScrollView;
    }

    private string _statusText = string.Empty;

    public string GetStatusText() => _statusText;

    public void SetStatusText(string statusText) => _statusText = statusText;

    private readonly bool _showActionLocations = true;

    /// <summary>
    /// Rebuilds the whole list on each call. For example, groups A (two items), B (none) and an
    /// unnamed group (one item) produce header A with two items, nothing for B, then one item
    /// without a header.
    /// </summary>
    public void ShowDependencyGroups(List<NamedItemList> groupedItems)
    {
        ContentPanel.Children.Clear();

        // The message appears for a null list, an empty list, or when every group's Items is null
        // or empty. Two empty named groups therefore show the message, not two bare headers.
        if (CollectionUtil.IsListNullOrEmpty(groupedItems) || groupedItems.All(group => CollectionUtil.IsListNullOrEmpty(group.Items())))
        {
            var NoItemsMsg = ControlFactory.CreateTextBlock(
                NoItemsMessage,
                new Thickness(5, 10, 5, 10),
                HorizontalAlignment.Stretch,
                VerticalAlignment.Top,
                true,
                false,
                false,
                null,
                null);
            
            ContentPanel.Children.Add(NoItemsMsg);
            
            return;
        }
        
        foreach(var group in groupedItems)
        {
            // Empty groups are skipped entirely, header included, so a header never appears
            // without items under it.
            if (!CollectionUtil.IsListNullOrEmpty(group.Items()))
            {
                if (!string.IsNullOrEmpty(group.Name))
                {
                    this.AddGroupHeader(group.Name);
                }

                this.FillItems(group.Items());
            }
        }
    }

    /// <summary>
    /// Добавляет заголовок для группы зависимостей
    /// </summary>
    private void AddGroupHeader(string groupName)
    {
        var groupGrid = new Grid { Margin = new Thickness(0, 5, 0, 0) };
        
        // The star/auto/star columns centre the name between two separators that share the
        // remaining width equally.
        groupGrid.AddGridColumns(new(1, GridUnitType.Star), GridLength.Auto, new(1, GridUnitType.Star));

        var groupHeader = ControlFactory.CreateTextBlock(
            groupName,
            new Thickness(5),
            HorizontalAlignment.Stretch,
            VerticalAlignment.Center,
            false,
            false,
            false,
            null,
            null);
        groupHeader.AddToGrid(groupGrid, 1, 0);

        // FindResource throws if no resource with this key is reachable from the control.
        Brush Background = (Brush)this.FindResource("Window.BorderBrush");
        ControlFactory.CreateHorizontalSeparator(null, null, Background).AddToGrid(groupGrid, 0, 0);

        Background = (Brush)this.FindResource("Window.BorderBrush");
        ControlFactory.CreateHorizontalSeparator(null, null, Background).AddToGrid(groupGrid, 2, 0);
        
        ContentPanel.Children.Add(groupGrid);
    }

    /// <summary>
    /// Добавляет страндартную панель для работы с зависимостями: имя и кнопка Open
    /// </summary>
    private void FillItems(System.Collections.IList dependencies)
    {
        Grid ItemGrid;
        // Every element of the non-generic list is cast to ModelDependency. An element of another
        // type throws during enumeration.
        foreach (ModelDependency dependency in dependencies)
        {
            ItemGrid = new Grid();

            ItemGrid.AddGridColumns(new(1, GridUnitType.Star), GridLength.Auto);

            var label = ControlFactory.CreateTextBlock(dependency.GetDisplayName(),
                new Thickness(0, 10, 5, 10),
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                true,
                false,
                true,
                null,
                null);

            label.ToolTip = dependency.GetDescription();
                
            label.AddToGrid(ItemGrid, 0, 0);

            var openButton = ControlFactory.CreateImageButton(
                OpenImageSource,
                GetOpenToolTip(dependency),
                24,
                24,
                16,
                16,
                null,
                new Thickness(0),
                null,
                true,
                System.Windows.HorizontalAlignment.Left,
                VerticalAlignment.Center,
                null,
                dependency,
                OnOpenClick);
            
            openButton.AddToGrid(ItemGrid, 1, 0);

            // The button is created and added even when CanOpen is false; it is only disabled.
            WpfUtil.EnableControls(CanOpen(dependency), openButton);

            ContentPanel.Children.Add(ItemGrid);

            // Action controls go straight into ContentPanel after the item's grid, so each action
            // is its own row under its dependency, inset by a 10-unit margin.
            foreach(ActionBase action in dependency.Actions)
            {
                var ActionButton = new ActionItemControl { Margin = new Thickness(10, 5, 10, 5) };

                // With locations on, each action shows its name and location; otherwise it shows
                // only its name.
                var actionDisplay = ShowActionLocations ? action.DisplayNameAndLocation : action.DisplayName;

                ActionButton.Bind(action, actionDisplay, false, false);
                ActionButton.AddSelected(OpenAction);

                ContentPanel.Children.Add(ActionButton);
            }            
        }
    }

    /// <summary>
    /// Tag holds the dependency passed to the factory in FillItems, so the subclass receives the
    /// item whose button was clicked.
    /// </summary>
    private void OnOpenClick(object sender, RoutedEventArgs e)
    {
        Open((ModelDependency)((ImageButton)sender).Tag);
    }

    private void OpenAction(object sender, RoutedEventArgs e)
    {
        // The sender is the ActionItemControl built in FillItems, and its Action is the one bound
        // there.
        GetWorkArea().NavigateToAction(((ActionItemControl)sender).Action);
    }

    protected string GetLocalizedFormat(string textKey, string p1)
    {
        // The localized text is the format string and p1 fills {0}; a localized text with a higher
        // placeholder makes string.Format throw FormatException.
        return string.Format(Localizer.Localize(this, textKey), p1);
    }
}
