/*
 * Lets the user pick the fields a Salesforce query returns: plain fields of the queried object
 * plus fields of related objects held as Children or Parents. SetQuery keeps the given query as
 * the original and edits a clone; each add or remove changes the clone, updates FieldList and
 * raises QueryChanged. CollectChanges reports differences between clone and original, and
 * ApplyToOriginal copies the edited lists onto the original. SetQuery must run before the other
 * members, as most of them read both query fields directly.
 */
using System.Linq;

namespace Views;

internal sealed partial class SalesforceQueryPage : System.Windows.Controls.UserControl
{
    private Morph.CSContracts.TypifiedText objectName;
    private Morph.CSContracts.MetaDataset metaDataset;
    private Morph.CSContracts.Actions.Salesforce.SalesforceQuery query;
    private Morph.CSContracts.Actions.Salesforce.SalesforceQuery originalQuery;
    /// <summary>
    /// While this is null the select button stays disabled; SetObjectExplorer re-evaluates it.
    /// </summary>
    private Morph.DataDrivers.Salesforce.SalesforceObjectExplorer objectExplorer;

    public SalesforceQueryPage() : base()
    {
        this.InitializeComponent();
    }

    private void OnFieldListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        this.UpdateControls();
    }

    private void OnSelectFieldsClick(object sender, System.Windows.RoutedEventArgs e)
	{
	    if (this.GetQuery() == null)
	    {
	        return;
	    }
	
	    string objectNameText;
	
	    try
	    {
	        // The object name is typified text resolved against the module parameters and meta
	        // dataset; if that throws, the exception message is appended to the error text.
	        objectNameText = this.ObjectName.GetTextValue(Morph.Global.Module.Parameters, this.GetMetaDataset(), false);
	    }
	    catch (System.Exception ex)
	    {
	        MessageDialogs.ShowError(ResourceStrings.ResolveString(548637764) + ex.Message, this);
	        return;
	    }
	
	    if (System.String.IsNullOrEmpty(objectNameText))
	    {
	        MessageDialogs.ShowError(ResourceStrings.ResolveString(548637798), this);
	        return;
	    }
	
	    // The dialog calls CanAddFields to accept or refuse a selection and AddFields to store it;
	    // the window holding this control becomes its owner.
	    SalesforceFieldSelectorDialog.ShowFieldSelector(objectNameText, this.GetObjectExplorer(), this.AddFields, this.CanAddFields, System.Windows.Window.GetWindow(this));
	}

    private void OnRemoveAllClick(object sender, System.Windows.RoutedEventArgs e)
	{
	    // Clears the list and every field collection of the edited clone; the original keeps its
	    // lists until ApplyToOriginal.
	    this.FieldList.Items.Clear();
	    this.query.FieldNames.Clear();
	    this.query.Children.Clear();
	    this.query.Parents.Clear();
	    this.UpdateControls();
	
	    this.OnQueryChanged(System.EventArgs.Empty);
	}

    private void OnRemoveFieldClick(object sender, System.Windows.RoutedEventArgs e)
	{
	    // Each remove button carries its SelectionItem in Tag. RefreshItems gives plain fields no
	    // value and related-object fields their SalesforceObject, which selects the FieldNames
	    // list that loses the key.
	    var item = (SelectionItem)((System.Windows.Controls.Button)sender).Tag;
	
	    if (item.GetValue() == null)
	    {
	        this.query.FieldNames.Remove(item.GetKey());
	    }
	    else
	    {
	        if (item.GetValue() is Morph.CSContracts.Actions.Salesforce.SalesforceObject relatedObject)
	        {
	            // The related object stays in Children or Parents even when its list becomes
	            // empty; ApplyToOriginal drops such objects.
	            relatedObject.FieldNames.Remove(item.GetKey());
	        }
	    }
	
	    this.FieldList.Items.Remove(item);
	
	    this.UpdateControls();
	
	    this.OnQueryChanged(System.EventArgs.Empty);
	}

    private bool CanAddFields(QualifiedObject target, System.Collections.Generic.List<string> fieldNames)
    {
        if (fieldNames == null || target == null)
        {
            return true;
        }
    
        if (target.IsHidden())
        {
            // Counts the fields of all children plus the new ones: children with 12 and 5 fields
            // and 3 new give 20, not below 20, so the add is refused. If query or Children is null
            // the sum is null and the comparison is false.
            return (this.query?.Children?.Sum(child => child.FieldNames?.Count) + fieldNames?.Count) < 20;
        }
        else if (target.IsSystem())
        {
            // Same count over parents with a limit of 55: 50 existing plus 5 new gives 55 and is
            // refused, while 50 plus 4 is accepted.
            return (this.query?.Parents?.Sum(parent => parent.FieldNames?.Count) + fieldNames?.Count) < 55;
        }
    
        return true;
    }

    private void AddFields(QualifiedObject target, System.Collections.Generic.List<string> fieldNames)
    {
        if (target.IsHidden())
        {
            // Looking up target.Key first means repeated selections for one target merge into a
            // single related object instead of adding another.
            var child = query.Children.FindByKey(target.Key);
    
            if (child == null)
            {
                // Hidden targets become children built from the schema; system targets become
                // parents built from the owner.
                child = new Morph.CSContracts.Actions.Salesforce.SalesforceObject(target.ObjectName, target.GetSchema());
                this.GetQuery().Children.Add(child);
            }
    
            child.FieldNames.AddIfNotExists(fieldNames);
        }
        else if (target.IsSystem())
        {
            var parent = GetQuery().Parents.FindByKey(target.Key);
    
            if (parent == null)
            {
                parent = new Morph.CSContracts.Actions.Salesforce.SalesforceObject(target.ObjectName, target.GetOwner());
                this.GetQuery().Parents.Add(parent);
            }
    
            parent.FieldNames.AddIfNotExists(fieldNames);
        }
        else
        {
            this.query.FieldNames.AddIfNotExists(fieldNames);
        }
    
        this.RefreshItems();
    
        this.OnQueryChanged(System.EventArgs.Empty);
    }

    private void UpdateControls()
    {
        Morph.Wpf.Common.Utils.WpfUtil.EnableControls(this.GetObjectExplorer() != null, this.SelectObjectButton);
        Morph.Wpf.Common.Utils.WpfUtil.EnableControls(this.FieldList.HasItems, this.RemoveSelectedButton);
    }

    public void CollectChanges(NamedItemCollection changes)
    {
        // Plain field names are compared in order with default string equality, related objects
        // with SalesforceObjectComparer; each differing list adds one entry holding the original
        // and edited values.
        if (!this.originalQuery.FieldNames.SequenceEqual(this.GetQuery().FieldNames))
        {
            changes.AddItem(this.originalQuery, ResourceStrings.ResolveString(548637698), this.originalQuery.FieldNames, this.GetQuery().FieldNames);
        }
    
        if (!this.originalQuery.Children.SequenceEqual(this.GetQuery().Children, new Morph.CSContracts.Actions.Salesforce.SalesforceObjectComparer()))
        {
            changes.AddItem(this.originalQuery, ResourceStrings.ResolveString(548637745), this.originalQuery.Children, this.GetQuery().Children);
        }
    
        if (!this.originalQuery.Parents.SequenceEqual(this.GetQuery().Parents, new Morph.CSContracts.Actions.Salesforce.SalesforceObjectComparer()))
        {
            changes.AddItem(this.originalQuery, ResourceStrings.ResolveString(548637730), this.originalQuery.Parents, this.GetQuery().Parents);
        }
    }

    public void ApplyToOriginal()
    {
        // The original gets a copy of the edited query's field name list rather than sharing it.
        this.originalQuery.FieldNames = this.GetQuery().FieldNames.Clone();
        // Children and parents whose field list is null or empty are left out, so related objects
        // emptied by removals do not reach the original.
        this.originalQuery.Children = new Morph.CSContracts.Actions.Salesforce.SalesforceObjectCollection(this.GetQuery().Children.Where(child => !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(child.FieldNames)));
        this.originalQuery.Parents = new Morph.CSContracts.Actions.Salesforce.SalesforceObjectCollection(this.GetQuery().Parents.Where(parent => !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(parent.FieldNames)));
    }

    public bool EnsureHasObjects(System.Action onEmpty)
    {
        if (!this.FieldList.HasItems)
        {
            if (onEmpty != null)
            {
                // The callback runs before focus moves here and the error is shown.
                onEmpty();
            }
    
            this.Focus();
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548635604), this);
    
            return false;
        }
    
        return true;
    }

    public void ClearItems()
    {
        this.FieldList.Items.Clear();
        this.UpdateControls();
    }

    private void RefreshItems()
    {
        if (this.query == null)
        {
            this.ClearItems();
            return;
        }
    
        this.FieldList.Items.Clear();
    
        foreach (var fieldName in this.query.FieldNames)
        {
            // Plain fields get only a key and a null value, which OnRemoveFieldClick uses to tell
            // them from related-object fields.
            this.FieldList.Items.Add(new SelectionItem(fieldName));
        }
    
        foreach (var child in this.query.Children)
        {
            foreach (var fieldName in child.FieldNames)
            {
                // Child captions join relationship name, field and object name with
                // resource-string separators; parent captions use only relationship name and
                // field.
                var caption = $"{child.RelationshipName}{ResourceStrings.ResolveString(548617795)}{fieldName}{ResourceStrings.ResolveString(548627627)}{child.ObjectName}{ResourceStrings.ResolveString(548627618)}";
                this.FieldList.Items.Add(new SelectionItem(fieldName, caption, child));
            }
        }
    
        foreach (var parent in this.query.Parents)
        {
            foreach (var fieldName in parent.FieldNames)
            {
                var caption = parent.RelationshipName + ResourceStrings.ResolveString(548617795) + fieldName;
                this.FieldList.Items.Add(new SelectionItem(fieldName, caption, parent));
            }
        }
    
        this.UpdateControls();
    }

    public Morph.CSContracts.TypifiedText ObjectName
    {
        get => this.objectName;
        set => this.objectName = value;
    }

    public Morph.CSContracts.MetaDataset GetMetaDataset()
    {
        return this.metaDataset;
    }

    public void SetMetaDataset(Morph.CSContracts.MetaDataset dataset)
    {
        this.metaDataset = dataset;
    }

    public Morph.CSContracts.Actions.Salesforce.SalesforceQuery GetQuery()
    {
        return this.query;
    }

    public void SetQuery(Morph.CSContracts.Actions.Salesforce.SalesforceQuery value)
    {
        // The caller's query stays untouched as the baseline for CollectChanges and the target of
        // ApplyToOriginal.
        this.query = value.Clone();
        this.originalQuery = value;
        this.RefreshItems();
    }

    public Morph.DataDrivers.Salesforce.SalesforceObjectExplorer GetObjectExplorer()
    {
        return this.objectExplorer;
    }

    public void SetObjectExplorer(Morph.DataDrivers.Salesforce.SalesforceObjectExplorer explorer)
    {
        this.objectExplorer = explorer;
        this.UpdateControls();
    }

    public event System.EventHandler QueryChanged;

    protected void OnQueryChanged(System.EventArgs e)
	{
	    this.QueryChanged?.Invoke(this, e);
	}
}
