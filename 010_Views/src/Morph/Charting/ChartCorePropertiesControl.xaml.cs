/*
 * Hosts a tabbed editor for a chart core's category columns, series, sort and settings, handing
 * each tab to a child control. Initialize stores the chart and dataset, and ShowProperties then
 * passes them to the child controls and loads their current values. HasPropertyChanges, Validate
 * and Apply work on those loaded values, so ShowProperties should run first. Apply writes the
 * category names, sort and settings back. The series-changed handler refreshes the sort tab and
 * raises PropertyChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Charting;
/// <summary>
/// Interaction logic for ChartCorePropertiesControl.xaml
/// </summary>
internal partial class ChartCorePropertiesControl : UserControl 
{
    //---------------------------------------
    // CREATION
    //---------------------------------------

    public ChartCorePropertiesControl() {
        InitializeComponent();
    }

    //---------------------------------------
    // PUBLIC -- INIT
    //---------------------------------------

    public ChartCore ChartCore { get; private set; }
    public MetaDataset MetaDataset { get; set; }

    public void Initialize (ChartCore chartCore, MetaDataset mds) {
        ChartCore = chartCore;
        MetaDataset = mds;
    }

    /// <summary>
    /// Returns without doing anything until Initialize has supplied both objects; Revert relies on
    /// this method to reload everything.
    /// </summary>
    public void ShowProperties () {
        if (null == ChartCore || null == MetaDataset) {
            return;
        }
        // The prevalidation label is shown only when the dataset is not calculated.
        WpfUtil.SetVisibility( ! MetaDataset.IsCalculated(MetaDataset), lblPrevalidation );

        ctlCategoryColumnNames.SetDataset(MetaDataset); 
        ctlSeries.SetChart(ChartCore); 
        ctlSeries.SetDataset(MetaDataset);
        ctlSort.ChartCore = ChartCore;
        ctlSort.MetaDataset = MetaDataset;
        ctlSettings.ChartCore = ChartCore;

        // Loads a clone of the first category's names into the editor, so the chart's own
        // collection is not handed to it.
        CategoryColumnNames = Category.ColumnNames.Clone();

        ctlSeries.RebuildSeriesRows();
        ctlSort.ShowProperties();
        ctlSettings.ShowProperties();
    }

    public bool HasPropertyChanges (ChartCore prevChartCore) {
        if (null == ChartCore || null == MetaDataset) {
            return false;
        }
        // Compares the names in the editor, in order, with the first category's names.
        bool categoryChanged = ! CategoryColumnNames.SequenceEqual(Category.ColumnNames);        
        // Series changes are checked against the previous chart passed in, not the current
        // ChartCore.
        bool seriesChanged = ctlSeries.DiffersFrom(prevChartCore);
        return categoryChanged || seriesChanged || ctlSort.HasPropertyChanges() || ctlSettings.HasPropertyChanges();
    }

    public bool Validate () {
        if (null != ChartCore && null != MetaDataset) {
            // Each check gets a tab-select callback so that a failure can bring its tab forward;
            // category is checked before sort.
            if ( ! ctlCategoryColumnNames.Validate(SelectCategoryTab)) {
                return false;
            }
            // Validate sort settings.
            if ( ! ctlSort.Validate(SelectSortTab)) {
                return false;
            }
        }    
        // Also returns true when the control was never initialized.
        return true;
    }

    public void Apply () {
        Category.ColumnNames = CategoryColumnNames;
        ctlSort.Apply();  
        ctlSettings.Apply();
    }

    public void Revert () {
        // Re-show all properties
        ShowProperties();
    }

    public void EditSeries (int index) {
        ctlSeries.EditSeries(index);
    }

    /// <summary>
    /// Objects that are neither Category nor Series leave the selected tab unchanged.
    /// </summary>
    public void SelectTabByObject (object obj) {
        if (obj is Category) {
            SelectCategoryTab();
            return;
        }
        if (obj is Series) {
            SelectSeriesTab();
            return;
        }
    }


    public void SelectCategoryTab () {
        tabControl.SelectedItem = tbiCategory;
    }

    public void SelectSortTab () {
        tabControl.SelectedItem = tbiSort;
    }

    public void SelectSeriesTab () {
        tabControl.SelectedItem = tbiSeries;
    }

    //---------------------------------------
    // PRIVATE -- HELPERS
    //---------------------------------------

    Morph.CSContracts.StringCollection CategoryColumnNames { 
        get => ctlCategoryColumnNames.GetFieldNames(); 
        set => ctlCategoryColumnNames.SetFieldNames(value);
    }

    /// <summary>
    /// Null when ChartCore is null; otherwise the first category.
    /// </summary>
    private Category Category => ChartCore?.Categories[0];

    private void ctlSeries_SeriesChanged (object sender, EventArgs e) {
        // The sort tab's series are refreshed before listeners are told of the change.
        ctlSort.UpdateSeries();
        OnPropertyChanged( EventArgs.Empty );
    }

    //---------------------------------------
    // EVENTS
    //---------------------------------------

    public event EventHandler PropertyChanged;

    protected void OnPropertyChanged (EventArgs e) {
        PropertyChanged?.Invoke(this, e);  
    }
}
