namespace Editors
{
    using Morph.CSContracts;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Morph.DataDrivers.Salesforce;
    using Morph.CSContracts.Actions.Salesforce;
    using Morph.CSContracts.Util;
    using System.Windows.Input;
    
    /// <summary>
    /// Interaction logic for SalesforceObjectExplorer.xaml
    /// </summary>
    internal sealed partial class SalesforceFieldPicker : UserControl, IComponentConnector
    {
        #region Fields

        /// <summary>This dialog's object name.</summary>
        private TypifiedText objectName;
        /// <summary>The connection.</summary>
        private MetaDataset connection;
        /// <summary>The query.</summary>
        private SalesforceQuery query;
        /// <summary>An original copy of the query which is preserved until field editing has finished.</summary>
        private SalesforceQuery originalQuery;
        /// <summary>The off-line explorer which is used as a source to retrieve field/object names.</summary>
        private SalesforceObjectExplorer explorer;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesforceFieldPicker"/> class.
        /// </summary>
        public SalesforceFieldPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event when the connection selection has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="s">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs s)
        {
            this.UpdateUI();
        }

        /// <summary>
        /// Handles the Click event of the fetch schema button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnFetchSchema_Click(object sender, RoutedEventArgs e)
        {
            //// Check if a query has been assigned
            if (this.GetQuery() == null)
            {
                return;
            }

            string obname = string.Empty;
            try
            {
                // Evaluating the name against host parameters can throw, so the user sees the
                // message and no dialog opens.
                obname = ObjectName.GetTextValue(AppHost.heb().Parameters, GetMetaDataset());
            }
            catch (Exception ex)
            {
                MessageDialog.lro("Could not evaluate Object Name: " + ex.Message, this);
                return;
            }

            // An empty evaluated name would give the dialog no object to browse.
            if (string.IsNullOrEmpty(obname))
            {
                MessageDialog.lro("The Object Name is not evaluated to a valid object name.", this);
                return;
            }

            //// Invoke the Salesforce Field Dialog
            FieldSelectionDialog.yuf(obname, this.explorer, (key, fields) =>
            {                
                if (key.eys())
                {
                    // Reuse an existing child relation with the same key, so repeated picks merge
                    // into one object instead of creating duplicates.
                    SalesforceObject soc = this.query.Children.FindByKey(key.Key);
                    if (object.ReferenceEquals(soc, null))
                    {
                        soc = new SalesforceObject(key.ObjectName, key.eym());
                        this.GetQuery().Children.Add(soc);
                    }

                    // Fields already present are skipped, so picking the same field twice leaves
                    // one entry.
                    soc.FieldNames.AddIfNotExists(fields);
                }
                else if (key.eyq())
                {
                    // Parents are looked up through GetQuery() while children use the field
                    // directly. Both read the same query.
                    SalesforceObject soc = this.GetQuery().Parents.FindByKey(key.Key);
                    if (object.ReferenceEquals(soc, null))
                    {
                        soc = new SalesforceObject(key.ObjectName, key.eyo());
                        this.GetQuery().Parents.Add(soc);
                    }

                    soc.FieldNames.AddIfNotExists(fields);
                }
                else
                {
                    //// Add the fields of the object itself
                    this.query.FieldNames.AddIfNotExists(fields);                    
                }

                //// Rebuild the field list
                this.LoadQueryElements();
                this.OnChanged(EventArgs.Empty);

            }, this.ValidateLimits, Window.GetWindow(this));
        }

        /// <summary>
        /// Handles the Click event of the clear button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The view and all three parts of the model are cleared together, so the list and
            // query stay in step.
            FieldsList.Items.Clear();
            this.query.FieldNames.Clear();
            this.query.Children.Clear();
            this.query.Parents.Clear();
            this.UpdateUI();

            this.OnChanged(EventArgs.Empty);
        }

        private void DeleteElement_Clicked(object sender, RoutedEventArgs e)
        {
            Button deleteButton = (Button)sender;
            FieldItem wrapper = (FieldItem)deleteButton.Tag;

            // Rows without an owning object belong to the queried object's own field list.
            if (wrapper.kec() == null)
            {
                query.FieldNames.Remove(wrapper.kea());
            }
            else
            {
                SalesforceObject childObj = wrapper.kec() as SalesforceObject;
                if (!ReferenceEquals(childObj, null))
                {
                    childObj.FieldNames.Remove(wrapper.kea());
                }
                else
                {
                    SalesforceObject parentObj = wrapper.kec() as SalesforceObject;
                    if (!ReferenceEquals(parentObj, null))
                    {
                        parentObj.FieldNames.Remove(wrapper.kea());
                    }
                }
            }

            // Only this row is removed, without a rebuild, so the other rows keep their place.
            FieldsList.Items.Remove(wrapper);
            this.UpdateUI();
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Function to check, whether there are fewer than 20 child or 55 parent fields
        /// </summary>
        /// <param name="e">The explorer node the fields belong to.</param>
        /// <param name="s">The fields to add.</param>
        /// <returns><c>true</c> if the fields may be added; otherwise <c>false</c>.</returns>
        private bool ValidateLimits(ExplorerNode e, List<string> s)
        {           
            if (s == null || e == null)
            {
                // With no node or no field list there is nothing to count, so the add is allowed
                // rather than blocked.
                return true;
            }

            if (e.eys())
            {
                // FieldNames lists that are null count as zero, so an object with no fields list
                // does not stop the sum.
                var noofFields = this.query?.Children?.Sum(skey => skey.FieldNames?.Count ?? 0);
                var sum = noofFields + s?.Count;
                // The check is strict: the total across all child objects plus the new fields must
                // stay below 20. For example, 15 existing plus 5 new gives 20 and is rejected,
                // while 15 plus 4 is accepted. If the query or its Children is null, the sum is a
                // null int?, and the comparison yields false, so nothing is added.
                return sum < 20;                
            }

            if(e.eyq())
            {
                var noofFields = this.query?.Parents?.Sum(skey => skey.FieldNames?.Count ?? 0);
                var sum = noofFields + s?.Count;
                // The same strict rule applies to parents, counted across all parent objects. For
                // example, 50 existing plus 5 new gives 55 and is rejected, while 50 plus 4 gives
                // 54 and passes.
                return sum < 55;
            }

            // Fields for the queried object itself are not limited here.
            return true;
        }

        /// <summary>
        /// Updates the UI.
        /// </summary>
        private void UpdateUI()
        {
            WpfUtil.EnableControls(this.GetObjectExplorer() != null, this.ExplorerButton);
            // Clear is only offered while rows exist. The explorer button needs an explorer to
            // browse.
            WpfUtil.EnableControls(FieldsList.HasItems, this.RemoveButton);
        }

        public void ValidateChanges(ChangeRecorder collector)
        {
            // Comparison is ordered, so the same fields in a different order are still recorded as
            // a change.
            if (!Enumerable.SequenceEqual(originalQuery.FieldNames, GetQuery().FieldNames))
            {
                collector.cxn(
                    originalQuery,                    
                "FieldNames changed",
                    originalQuery.FieldNames,
                    GetQuery().FieldNames);
            }
            // The comparer decides when two related objects count as equal. A new instance with
            // the same contents is not reported merely because the clone made new objects.
            if (!Enumerable.SequenceEqual(originalQuery.Children, GetQuery().Children, new SalesforceObjectComparer()))
            {
                collector.cxn(
                    originalQuery,                    
                "Child rules changed",
                originalQuery.Children,
                GetQuery().Children);
            }
            if (!Enumerable.SequenceEqual(originalQuery.Parents, GetQuery().Parents, new SalesforceObjectComparer()))
            {
                collector.cxn(
                    originalQuery,                    
                "Parent rules changed",
                originalQuery.Parents,
                GetQuery().Parents);
            }
        }

        public void CopyFilteredSelection()
        {
            // The original gets a copy of the edited query's field name list rather than sharing it.
            originalQuery.FieldNames = GetQuery().FieldNames.Clone();
            // Only child objects that still have fields are kept, so related objects emptied
            // through deletion are not stored.
            originalQuery.Children = new SalesforceObjectCollection(GetQuery().Children.Where(e => !CollectionUtil.IsListNullOrEmpty(e.FieldNames)));
            originalQuery.Parents = new SalesforceObjectCollection(GetQuery().Parents.Where(e => !CollectionUtil.IsListNullOrEmpty(e.FieldNames)));
        }

        public bool EnsureHasItems(Action onNone)
        {
            if (!FieldsList.HasItems)
            {
                if (onNone != null)
                {
                    // The caller's hook runs before focus and the message, so it can bring this
                    // control into view first.
                    onNone();
                }
                this.Focus();
                MessageDialog.lro("Please define at least one Field to query.", this);
                return false;
            }

            return true;
        }

        public void ClearItems()
        {
            FieldsList.Items.Clear();
            this.UpdateUI();
        }

        /// <summary>
        /// Loads the query elements.
        /// </summary>
        private void LoadQueryElements()
        {
            // With no query assigned, the list is emptied and the buttons are disabled.
            if (object.ReferenceEquals(this.query, null))
            {
                this.ClearItems();
                return;
            }

            FieldsList.Items.Clear();
            foreach (string field in this.query.FieldNames)
            {
                FieldsList.Items.Add(new FieldItem(field));
            }

            foreach (SalesforceObject soc in this.query.Children)
            {
                foreach (string field in soc.FieldNames)
                {
                    // Child rows show the relation, field and source object, while parent rows
                    // show only the relation path.
                    string text = soc.RelationshipName + "." + field + " FROM " + soc.ObjectName + StringTable.bgw(1647299638);
                    FieldsList.Items.Add(new FieldItem(field, text, soc));
                }
            }

            foreach (SalesforceObject soc in this.query.Parents)
            {
                foreach (string field in soc.FieldNames)
                {
                    string text = soc.RelationshipName + "." + field;
                    FieldsList.Items.Add(new FieldItem(field, text, soc));
                }
            }

            this.UpdateUI();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public TypifiedText ObjectName
        {
            get { return this.objectName; }
            set { this.objectName = value; }
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <returns>The connection.</returns>
        public MetaDataset GetMetaDataset()
        {
            return this.connection;
        }

        /// <summary>
        /// Sets the connection.
        /// </summary>
        /// <param name="value">The connection.</param>
        public void SetMetaDataset(MetaDataset value)
        {
            this.connection = value;
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        /// <returns>The query.</returns>
        public SalesforceQuery GetQuery()
        {
            return this.query;
        }

        /// <summary>
        /// Sets the query.
        /// </summary>
        /// <param name="value">The query.</param>
        public void SetQuery(SalesforceQuery value)
        {
            // The control edits a clone, while the caller's instance is kept as originalQuery.
            // ValidateChanges compares the two, and CopyFilteredSelection writes the edited state
            // back into that same instance.
            this.query = value.Clone();
            this.originalQuery = value;
            this.LoadQueryElements();
        }

        /// <summary>
        /// Gets the explorer.
        /// </summary>
        /// <returns>The explorer.</returns>
        public SalesforceObjectExplorer GetObjectExplorer()
        {
            return this.explorer;
        }

        /// <summary>
        /// Sets the explorer.
        /// </summary>
        /// <param name="value">The explorer.</param>
        public void SetObjectExplorer(SalesforceObjectExplorer value)
        {
            this.explorer = value;
            this.UpdateUI();                
        }
               
        #endregion

        #region Events

        /// <summary>If subscribed, the event is raised when the selected fields have changed.</summary>
        public event EventHandler Changed;

        /// <summary>Raises the <c>Changed</c> event.</summary>
        protected void OnChanged(EventArgs s)
        {
            // Without subscribers the delegate is null, so the call is skipped.
            if (!object.ReferenceEquals(this.Changed, null))
            {
                this.Changed(this, s);
            }
        }
        #endregion
    }
}
