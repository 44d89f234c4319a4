/*
 * Shows one dataset column as a filter facet: a searchable list of its distinct values plus a
 * button that summarises the current selection. BindAsync binds the base control first, then
 * creates a facet view through the dataset service if none was passed in, then binds FacetList to
 * it and restores its presentation info. Applying, refreshing, closing the popup and changing the
 * search text all end in UpdateFacetTexts, which writes either the selection summary or the count
 * of distinct values to FacetButton. Most filter-state queries are answered by FacetList, and
 * several private handlers turn FacetList events into base-class events.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;



namespace Views;



internal sealed partial class FacetFilterView : FacetColumnControl
{
    public FacetFilterView()
    {
        InitializeComponent();
    }



    public new BasicFacetView GetFacetView()
    {
        return (BasicFacetView)base.GetFacetView();
    }


    public override async Task BindAsync(string facetName, int columnIndex, MetaColumn column, FacetViewBase facetView, FacetPresentationInfo presentationInfo, DatasetFacetService facetService)
    {
        await base.BindAsync(facetName, columnIndex, column, facetView, presentationInfo, facetService);

        if (facetView == null)
        {
            // With no view yet, this disables SearchBox and FacetList while the view is being
            // created.
            SetVocabularyBusyState();
            BasicFacetView basicFacetView = await GetDatasetService().CreateFilterFacetViewAsync(columnIndex);
            SetFacetView(basicFacetView);
        }

        // This second call runs after a view is set, so it re-enables the search box and list.
        SetVocabularyBusyState();
        FacetList.Bind(GetFacetView(), column);
        SetDefaultPresentationInfo(presentationInfo);

        UpdateFacetTexts();
    }



    public override void Apply()
    {
        FacetList.RefreshGrid();
        UpdateFacetTexts();
    }



    public override void OnActivated()
    {
        base.OnActivated();
        FacetList.ClearGrid();
    }



    public override void Refresh()
    {
        // BeginInvoke only queues RefreshFacetList on the control's dispatcher, so Refresh returns
        // before the list or the texts have changed.
        Dispatcher.BeginInvoke(new Action(RefreshFacetList));
    }



    /// <summary>
    /// CanApply asks FacetList.IsFiltered, IsFiltered asks HasAppliedSelection and HasSelection
    /// asks HasChanges, so each name here maps to a differently named FacetList query.
    /// </summary>
    public override bool CanApply()
    {
        return FacetList.IsFiltered();
    }



    public override bool IsFiltered()
    {
        return FacetList.HasAppliedSelection();
    }



    public override bool HasSelection()
    {
        return FacetList.HasChanges();
    }



    public override string GetTitle()
    {
        // The summary is used as the title only when it is non-empty; otherwise a fixed resource
        // string is returned.
        string summary = FacetList.FormatSelectionSummary(ResourceStrings.ResolveString(548506833));
        if (!string.IsNullOrEmpty(summary))
        {
            return summary;
        }

        return ResourceStrings.ResolveString(548506871);
    }



    private void UpdateFacetTexts()
    {
        // If there is no view, or the view is invalid or still updating, nothing is changed and
        // the button keeps its previous text.
        if (base.GetFacetView() != null && !base.GetFacetView().IsInvalid && !base.GetFacetView().IsUpdating)
        {
            if (IsFiltered())
            {
                FacetButton.ShowMessage(IsFiltered(), HasSelection(), FacetList.FormatSelectionSummary(ResourceStrings.ResolveString(548506852)), null);
            }
            else
            {
                // A length of 0 gives "No different values"; otherwise N0 adds digit grouping, for
                // example 12,345 in an English culture.
                string details = string.Format(Localizer.Localize("{0} different values"), ((ListBasedFacetView)GetFacetView()).Length == 0 ? "No" : ((ListBasedFacetView)GetFacetView()).Length.ToString("N0"));
                FacetButton.ShowMessage(IsFiltered(), HasSelection(), details, GetFacetView().IsUnique);
            }
        }
    }



    private void SetVocabularyBusyState()
    {
        WpfUtil.EnableControls(base.GetFacetView() != null, SearchBox, FacetList);
    }



    private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The list and button stay disabled while the search string is applied, so the user cannot
        // act on a half-updated list; Apply then refreshes the grid and the texts.
        WpfUtil.EnableControls(false, FacetList, FacetButton);

        await GetFacetView().SetSearchString(SearchBox.Text);

        WpfUtil.EnableControls(true, FacetList, FacetButton);
        Apply();
    }



    private void TheDataGrid_FacetPopupClosed(object sender, EventArgs e)
    {
        UpdateFacetTexts();
    }



    private void OnAfterReselect(object sender, EventArgs e)
    {
        OnExpanded(e);
    }



    private void OnContentChanged(object sender, EventArgs e)
    {
        // A content change raises Saved and then Collapsed, in that order.
        OnSaved(e);
        OnCollapsed(e);
    }



    private void OnItemsSourceChanged(object sender, EventArgs e)
    {
        OnValueChanged(e);
    }



    private void OnReselect(object sender, EventArgs e)
    {
        OnSelectionChanged(e);
    }



    private void OnSelectionChanged(object sender, EventArgs e)
    {
        // The incoming arguments are dropped and the one-argument overload is raised with
        // EventArgs.Empty.
        OnSelectionChanged(EventArgs.Empty);
    }



    public void ApplySelectOperation(SelectOperation selectOperation)
    {
        FacetList.ApplySelection(selectOperation);
    }



    public override FacetPresentationInfo GetDefaultPresentationInfo()
    {
        return FacetList.GetPresentationInfo();
    }

    public override void SetDefaultPresentationInfo(FacetPresentationInfo fpi)
    {
        FacetList.ApplyPresentationInfo(fpi);
    }

    public override MetaColumn? GetMetaColumn()
    {
        return base.GetMetaColumn();
    }



    public override void SetMetaColumn(MetaColumn? value)
    {
        base.SetMetaColumn(value);
        FacetList.SetMetaColumn(value);
    }



    public override bool IsEnabled()
    {
        return FacetList.HasSelection();
    }



    public override void CopySelectedCells()
    {
        FacetList.ShowSelectedCells();
    }



    private void RefreshFacetList()
    {
        FacetList.Refresh();
        UpdateFacetTexts();
    }
}
