namespace Views;

using System;
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Queries;
using Morph.Queries;


internal sealed partial class DatabaseQueryEditor : CatalogItemPageBase {
    
    private Morph.CSContracts.Queries.Query _originalQuery;
    
    /// <summary>
    /// DatabaseQueryEditor Constructor
    /// </summary>
    public DatabaseQueryEditor(Morph.CSContracts.Catalog.CatalogItem catalogItem, Morph.CSContracts.Catalog.Results.CatalogResultBase result) : 
            base(catalogItem, result) {
        this.InitializeComponent();
    }
    
    public Morph.CSContracts.Catalog.Results.DatabaseQueryResult GetDatabaseResult() {
        return ((Morph.CSContracts.Catalog.Results.DatabaseQueryResult)(this.GetResult()));
    }
    
    public override void CaptureQuery() {
        this._originalQuery = GetDatabaseResult().Query.Clone();
    }
    
    public override void RestoreQuery() {
        GetDatabaseResult().Query = _originalQuery;
    }
    
    public override bool ValidateInput(global::System.Action onApply = default) {
        if (this._originalQuery.IsEmpty()) {
            this.queryButton.Focus();
            MessageDialogs.ShowError(StringTable.ResolveString(548551433), (System.Windows.DependencyObject)this);
            return false;
        }
        return true;
    }
    
    private void QueryButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
        this.ShowQueryDialog();
    }
    
    private void ShowQueryDialog() {
        RepositoryProgressController.LoadRepository(new System.Action(this.EditQuery), true, null);
    }
    
    private void EditQuery() {
        var originalQuery = this._originalQuery.Clone();
        if (!Morph.Queries.QueryWindow.ShowQueryDialog(ref this._originalQuery, null, null, System.Windows.Window.GetWindow(this)))
            this._originalQuery = originalQuery; // cancel, restore
    }
}
