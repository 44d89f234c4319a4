/*
 * Edits a Salesforce query. LoadQuery keeps the caller's query plus the result of Clone(), and the
 * controls are filled from that clone. AppendChanges lists each value that differs from the
 * caller's query, and ApplyToQuery writes the values back into it; the fields panel takes part in
 * all three steps. SetConnector builds one driver and object explorer, shared by the object picker
 * and the fields panel, and ReleaseResources cancels listing and disposes that driver.
 */
namespace Views;

using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Salesforce;
using Morph.DataDrivers.Salesforce;


internal sealed partial class SalesforceQueryEditor : System.Windows.Controls.UserControl {
    
    /// <summary>
    /// True only while PopulateFromQuery sets values, so toggle events fired by those sets do not
    /// call SetPanels early.
    /// </summary>
    private bool _initializing;
    
    /// <summary>
    /// Created here, and disposed when a new connector is set and in ReleaseResources.
    /// </summary>
    private Morph.DataDrivers.Salesforce.SalesforceDriver _driver;
    
    /// <summary>
    /// Holds the result of Clone() on the loaded query; GetOriginalQuery returns this one.
    /// </summary>
    private Morph.CSContracts.Actions.Salesforce.SalesforceQuery _testSettings;
    
    /// <summary>
    /// The caller's query object, used as the baseline in AppendChanges and updated in place by
    /// ApplyToQuery.
    /// </summary>
    private Morph.CSContracts.Actions.Salesforce.SalesforceQuery _originalSettings;
    
    private Morph.CSContracts.MetaDataset _dataset;
    
    /// <summary>
    /// SalesforceQueryEditor Constructor
    /// </summary>
    public SalesforceQueryEditor() {
        this.InitializeComponent();
    }
    
    public void PopulateFromQuery() {
        this._initializing = true;
        // The object name and record limit are bound with whatever dataset was set before this
        // call.
        this.SetObjectName(this.GetOriginalQuery().ObjectName.Clone());
        this.SetUseFilter(this.GetOriginalQuery().UseFilter);
        this.SetFilter(this.GetOriginalQuery().Filter);
        this.SetUseFirstObjects(this.GetOriginalQuery().UseFirstObjects);
        this.SetMaxRecords(this.GetOriginalQuery().FirstObjects.Clone());
        this.fieldsPanel.ObjectName = this.GetObjectName();
        this.fieldsPanel.SetQuery(this._originalSettings);
        this._initializing = false;
        // After the flag is cleared, the panels are shown or hidden once to match both toggles.
        this.SetPanels();
    }
    
    public void AppendChanges(PropertyChangeList collector) {
        if (!this.GetObjectName().Equals(this._originalSettings.ObjectName))
            collector.AddItem(this._originalSettings, StringTable.ResolveString(548609104), this._originalSettings.ObjectName, this.GetObjectName());
        if (this.GetUseFilter() != this._originalSettings.UseFilter)
            collector.AddItem(this._originalSettings, StringTable.ResolveString(548628108), this._originalSettings.UseFilter, this.GetUseFilter());
        // The filter and the record limit are compared only while their toggles are on, so editing
        // the filter with filtering off records no change. The strings compare by value with !=.
        if (this.GetUseFilter() && (this.GetFilter() != this._originalSettings.Filter))
            collector.AddItem(this._originalSettings, StringTable.ResolveString(548628156), this._originalSettings.Filter, this.GetFilter());
        if (this.GetUseFirstObjects() != this._originalSettings.UseFirstObjects)
            collector.AddItem(this._originalSettings, StringTable.ResolveString(548635149), this._originalSettings.UseFirstObjects, this.GetUseFirstObjects());
        if (this.GetUseFirstObjects() && (!this.GetMaxRecords().Equals(this._originalSettings.FirstObjects)))
            collector.AddItem(this._originalSettings, StringTable.ResolveString(548635191), this._originalSettings.FirstObjects, this.GetMaxRecords());
        this.fieldsPanel.CollectChanges(collector);
    }
    
    public void ApplyToQuery() {
        this._originalSettings.ObjectName = this.GetObjectName();
        this._originalSettings.UseFilter = this.GetUseFilter();
        // With a toggle off, the stored filter or record limit is left as it was.
        if (this.GetUseFilter())
            this._originalSettings.Filter = this.GetFilter();
        this._originalSettings.UseFirstObjects = this.GetUseFirstObjects();
        if (this.GetUseFirstObjects())
            this._originalSettings.FirstObjects = this.GetMaxRecords();
        this.fieldsPanel.ApplyToOriginal();
    }
    
    public void ReleaseResources() {
        this.ClearObjectChoices();
        this._driver?.Dispose();
    }
    
    public void ClearObjectChoices() {
        this.objectPicker.CancelListing();
    }
    
    private void Setting_Changed(object sender, System.EventArgs e) {
        this.RaiseChanged(e);
    }
    
    public void SetConnector(Morph.CSContracts.DataConnectors.SalesforceDataConnector salesforceDataConnector) {
        try
        {
            // Both consumers are detached before the old driver is disposed, and a null connector
            // leaves them with no explorer.
            this.objectPicker.SetObjectExplorer(null);
            this.fieldsPanel.SetObjectExplorer(null);
            // Any previous driver is disposed before it is dropped.
            this._driver?.Dispose();
            this._driver = null;
            if (salesforceDataConnector != null)
            {
                this._driver = new Morph.DataDrivers.Salesforce.SalesforceDriver(salesforceDataConnector);
                // One explorer over the new driver is shared by the object picker and the fields
                // panel.
                var explorer = new Morph.DataDrivers.Salesforce.SalesforceObjectExplorer(this._driver);
                this.objectPicker.SetObjectExplorer(explorer);
                this.fieldsPanel.SetObjectExplorer(explorer);
            }
        }
        catch (System.Exception)
        {
            // On failure, both consumers are left without an explorer and the field is cleared
            // before the exception is rethrown.
            this.objectPicker.SetObjectExplorer(null);
            this.fieldsPanel.SetObjectExplorer(null);
            this._driver = null;
            throw;
        }
    }
    
    /// <summary>
    /// SetPanels method
    /// </summary>
    private void SetPanels() {
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.GetUseFilter(), this.filterPanel);
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.GetUseFirstObjects(), this.firstObjectsBox);
    }
    
    private void UseFilterButton_Checked(object sender, System.Windows.RoutedEventArgs e) {
        if (!this._initializing)
            this.SetPanels();
    }
    
    private void UseFilterButton_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
        if (!this._initializing)
            this.SetPanels();
    }
    
    private void FilterMoreButton_Click(object sender, System.Windows.RoutedEventArgs e) {
        // The dialog edits the current filter text. A null result means it was cancelled, and an
        // unchanged text raises no Changed event.
        var newFilter = Morph.Parameters.ParameterizedTextDialog.ShowParameterizedTextDialog(this.GetFilter(), null, null, System.Windows.Window.GetWindow(this));
        if ((newFilter == null))
            return;
        if ((this.GetFilter() == newFilter))
            return;
        this.SetFilter(newFilter);
        this.RaiseChanged(System.EventArgs.Empty);
    }
    
    private Morph.CSContracts.TypifiedText GetObjectName() {
        return this.objectPicker.TypifiedText;
    }
    
    private void SetObjectName(Morph.CSContracts.TypifiedText value) {
        this.objectPicker.SetValueWithColumns(value, this.GetMetaDataset());
    }
    
    private bool GetUseFilter() {
        return this.useFilterToggle.IsChecked.GetValueOrDefault();
    }
    
    private void SetUseFilter(bool value) {
        this.useFilterToggle.IsChecked = value;
    }
    
    /// <summary>
    /// The filter text lives in this field rather than in a control, and the user edits it through
    /// the parameterized text dialog.
    /// </summary>
    private string _filter = string.Empty;
    
    private string GetFilter() {
        return this._filter;
    }
    
    private void SetFilter(string value) {
        this._filter = value;
    }
    
    private bool GetUseFirstObjects() {
        return this.useFirstToggle.IsChecked.GetValueOrDefault();
    }
    
    private void SetUseFirstObjects(bool value) {
        this.useFirstToggle.IsChecked = value;
    }
    
    private Morph.CSContracts.TypifiedNumber GetMaxRecords() {
        return this.firstObjectsBox.TypifiedNumber;
    }
    
    private void SetMaxRecords(Morph.CSContracts.TypifiedNumber value) {
        this.firstObjectsBox.BindTo(value, this.GetMetaDataset());
    }
    
    public Morph.CSContracts.Actions.Salesforce.SalesforceQuery GetOriginalQuery() {
        return this._testSettings;
    }
    
    public void LoadQuery(Morph.CSContracts.Actions.Salesforce.SalesforceQuery value) {
        this._originalSettings = value;
        this._testSettings = value.Clone();
        this.PopulateFromQuery();
    }
    
    public Morph.CSContracts.MetaDataset GetMetaDataset() {
        return this._dataset;
    }
    
    public void SetMetaDataset(Morph.CSContracts.MetaDataset value) {
        this._dataset = value;
        // The fields panel gets the dataset at once; the other bound controls get it on the next
        // PopulateFromQuery.
        this.fieldsPanel.SetMetaDataset(value);
    }
    
    /// <summary>
    /// Changed event
    /// </summary>
    public event System.EventHandler Changed;
    
    protected void RaiseChanged(System.EventArgs e) {
        this.Changed?.Invoke(this, e);
    }
}
