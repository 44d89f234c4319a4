/*
 * Shows one Salesforce object as a WPF tree with three roots: the object itself, a "CHILD
 * RELATIONSHIPS" folder and a "PARENT RELATIONSHIPS" folder, and fills the folders only when they
 * are expanded. Initialize must run first; it stores the object name and explorer, builds the
 * roots and hooks the bubbling Expanded event that drives every load. Each load awaits
 * DescribeObject on the shared explorer, then swaps placeholder children for nodes sorted by
 * display name. Parent nodes can be expanded again and again down to a depth limit, each level
 * adding a dotted relationship path. Selecting a node describes its object and raises
 * ObjectSelected with the node's tag and field names.
 */
using System;
using System.Linq;

namespace App.Views
{
    internal sealed class SalesforceObjectTreeView : ExplorerTreeBase
    {
        #region Fields

        /// <summary>
        /// Explorer set by Initialize; every DescribeObject call in this class goes through it.
        /// </summary>
        private Morph.DataDrivers.Salesforce.SalesforceObjectExplorer _mSfOe;
        private System.Windows.Controls.TreeViewItem _mggTvParentData;
        private System.Windows.Controls.TreeViewItem _mggTvChildData;
        private System.Windows.Controls.TreeViewItem _mggTvParentMetaData;
        /// <summary>
        /// Cancels the describe started by the previous selection; OnSelectedItemChanged replaces
        /// it each time it starts a new one.
        /// </summary>
        private System.Threading.CancellationTokenSource _mcancelSource;
        /// <summary>
        /// One source shared by all three expansion loaders, so starting any expansion cancels
        /// whichever expansion load is still in flight.
        /// </summary>
        private System.Threading.CancellationTokenSource _mconnectCancelSource;
        /// <summary>
        /// Root object name; both folder loaders describe this object, not the selected or expanded
        /// node.
        /// </summary>
        private string _mgcObject = string.Empty;
        private Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> _mSelectedObject;

        #endregion Fields

        public event Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> ObjectSelected
        {
            // Lock-free subscribe: combine against a snapshot, then publish only if the field
            // still holds that snapshot; if another thread changed it meanwhile, CompareExchange
            // returns the newer value and the loop retries combining with it.
            add
            {
                Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> handler = _mSelectedObject;
                Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> priorHandler;
                do
                {
                    priorHandler = handler;
                    Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> theHandler = (Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>>)Delegate.Combine(priorHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _mSelectedObject, theHandler, priorHandler);
                } while (!ReferenceEquals(handler, priorHandler));
            }

            // Same compare-exchange retry loop as add, using Delegate.Remove; removing a handler
            // that is not subscribed leaves the list as it was.
            remove
            {
                Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> handler = _mSelectedObject;
                Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> priorHandler;
                do
                {
                    priorHandler = handler;
                    Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>> theHandler = (Morph.CSContracts.ObjectEventHandler<Tuple<NodeTag, System.Collections.Generic.List<string>>>)Delegate.Remove(priorHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _mSelectedObject, theHandler, priorHandler);
                } while (!ReferenceEquals(handler, priorHandler));
            }
        }

        protected void RaiseObjectSelected(Morph.CSContracts.ObjectEventArgs<Tuple<NodeTag, System.Collections.Generic.List<string>>> e)
        {
            // Reads the field once, so a handler removed concurrently cannot cause a null call
            // between check and invoke.
            _mSelectedObject?.Invoke(this, e);
        }

        protected void RaiseObjectSelected(NodeTag selectedObject, System.Collections.Generic.List<string> fieldNames)
        {
            // A null tag and null field list together tell subscribers that nothing usable is
            // selected.
            RaiseObjectSelected(new Morph.CSContracts.ObjectEventArgs<Tuple<NodeTag, System.Collections.Generic.List<string>>>(new Tuple<NodeTag, System.Collections.Generic.List<string>>(selectedObject, fieldNames)));
        }

        #region Main

        public void Initialize(string objName, Morph.DataDrivers.Salesforce.SalesforceObjectExplorer sfoe)
        {
            _mgcObject = objName;
            _mSfOe = sfoe;
            // The root gets a NodeTag so selecting it describes the object; the two folders get
            // null tags, which selection treats as nothing selected.
            _mggTvParentData = CreateTreeViewItem(_mgcObject, null, new NodeTag(_mgcObject, string.Empty, string.Empty, false));
            _mggTvChildData = CreateTreeViewItem(@"CHILD RELATIONSHIPS", null, null);
            // A dummy child makes the folder show an expand arrow before any data is loaded; the
            // loaders replace it.
            _mggTvChildData.Items.Add(CreateTreeViewDummyItem());
            _mggTvParentMetaData = CreateTreeViewItem(@"PARENT RELATIONSHIPS", null, null);
            _mggTvParentMetaData.Items.Add(CreateTreeViewDummyItem());
            AddTreeItems(_mggTvParentData, _mggTvChildData, _mggTvParentMetaData);
            // Registered on the tree itself, so Expanded events from any nested TreeViewItem
            // bubble up to one handler.
            this.AddHandler(System.Windows.Controls.TreeViewItem.ExpandedEvent, new System.Windows.RoutedEventHandler(HandleTreeItemExpand));
        }

        /// <summary>
        /// async void, so exceptions are handled here; anything escaping would reach the
        /// dispatcher.
        /// </summary>
        protected override async void OnSelectedItemChanged(System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            System.Threading.CancellationTokenSource cancelSource = null;
            try
            {
                // Cancels the previous selection's describe before checking the new one, so a
                // stale result cannot be raised for an old node.
                _mcancelSource?.Cancel();
                if (GetSelectedTreeItem() == null || GetSelectedTreeItem().Tag == null)
                {
                    RaiseObjectSelected(null, null);
                    return;
                }
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                BusyIndicator.Show("Processing...", null, System.Windows.Window.GetWindow(this));
                NodeTag selectedComposite = (NodeTag)GetSelectedTreeItem().Tag;
                // The local copy lets the finally block tell whether a newer selection has since
                // replaced the field.
                cancelSource = new System.Threading.CancellationTokenSource();
                _mcancelSource = cancelSource;
                var result = await _mSfOe.DescribeObject(selectedComposite.ObjectName, true, _mcancelSource.Token);
                // Raised only after the describe completes; a canceled describe throws before
                // this, so no event fires for the superseded node.
                RaiseObjectSelected(selectedComposite, result.FieldNames);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception excp)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ErrorReporter.ShowError(@"Unable to retrieve fields from the object with error:  " + excp.Message, this);
            }
            finally
            {
                // Only the latest request hides the busy UI. Example: select A, then B before A
                // returns; if A is canceled its finally sees the field now holds B's source and
                // leaves B's indicator showing. A null local means the method returned early or
                // failed before starting a request, so it hides.
                if (cancelSource == null || _mcancelSource == cancelSource)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    BusyIndicator.Hide();
                }
            }
        }

        /// <summary>
        /// Loads the parent-relationship folder from a describe of the root object and gives each
        /// node depth 1.
        /// </summary>
        private async System.Threading.Tasks.Task ExpandMetadataDataItemsFolder()
        {
            try
            {
                _mconnectCancelSource?.Cancel();
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                BusyIndicator.Show("Loading Child Objects from Salesforce...", null, System.Windows.Window.GetWindow(this));
                _mconnectCancelSource = new System.Threading.CancellationTokenSource();
                var result = await _mSfOe.DescribeObject(_mgcObject, true, _mconnectCancelSource.Token);
                System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> tvis = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>();
                // Cleared only after the describe returns, so the dummy stays visible while
                // waiting and is still there if the load is canceled.
                _mggTvParentMetaData.Items.Clear();
                if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(result.ParentRelationships))
                    _mggTvParentMetaData.Items.Add(CreateTreeViewDummyItem(@"No Parent Objects were found. (more of a precedents)"));
                else
                {
                    foreach (Morph.DataDrivers.Salesforce.SoqlRelationship relation in result.ParentRelationships)
                    {
                        // One relationship can name several objects; each qualified name becomes
                        // its own node sharing the relationship name.
                        foreach (string qualifiedName in relation.QualifiedObjectNames)
                        {
                            var composite = new NodeTag(qualifiedName, relation.RelationshipName, relation.RelationshipName, true, false);
                            composite.SetDepth(1);
                            System.Windows.Controls.TreeViewItem tvi = CreateTreeViewItem(composite.DisplayName, null, composite);
                            // Dummy child keeps each parent node expandable, which routes it to
                            // ExpandParentDataItem later.
                            tvi.Items.Add(CreateTreeViewDummyItem());
                            tvis.Add(tvi);
                        }
                    }
                }
                // Nodes are collected first and added after sorting, e.g. display names "Owner"
                // and "Account" are added as "Account", "Owner".
                foreach (System.Windows.Controls.TreeViewItem tvi in tvis.OrderBy(e => ((NodeTag)e.Tag).DisplayName))
                    _mggTvParentMetaData.Items.Add(tvi);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception excp)
            {
                // Clears busy state early and replaces the folder contents with an error node, so
                // a failure shows in the tree instead of a dialog.
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                _mggTvParentMetaData.Items.Clear();
                _mggTvParentMetaData.Items.Add(CreateExceptionTreeItem(@"Error loading Parent Objects from salesforce", excp));
            }
            finally
            {
                // Runs for success, cancellation and failure alike, so even a canceled load hides
                // the busy indicator.
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
            }
        }

        /// <summary>
        /// Loads the child-relationship folder from the same root describe; these nodes get no
        /// dummy child, so they never expand.
        /// </summary>
        protected async System.Threading.Tasks.Task LoadChildRelationsAsync()
        {
            try
            {
                _mconnectCancelSource?.Cancel();
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                BusyIndicator.Show("Loading Child Objects from Salesforce...", null, System.Windows.Window.GetWindow(this));
                _mconnectCancelSource = new System.Threading.CancellationTokenSource();
                var result = await _mSfOe.DescribeObject(_mgcObject, true, _mconnectCancelSource.Token);
                System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> tvis = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>();
                _mggTvChildData.Items.Clear();
                if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(result.ChildRelationships))
                    _mggTvChildData.Items.Add(CreateTreeViewDummyItem(@"No Child Objects were found."));
                else
                {
                    foreach (Morph.DataDrivers.Salesforce.SoqlRelationship relation in result.ChildRelationships)
                    {
                        foreach (string qualifiedName in relation.QualifiedObjectNames)
                        {
                            // Child nodes are built with the flag pair opposite to parent nodes
                            // (false, true), so expanding them does not reach
                            // ExpandParentDataItem.
                            var composite = new NodeTag(qualifiedName, relation.RelationshipName, relation.RelationshipName, false, true);
                            System.Windows.Controls.TreeViewItem tvi = CreateTreeViewItem(composite.DisplayName, null, composite);
                            tvis.Add(tvi);
                        }
                    }
                }
                foreach (System.Windows.Controls.TreeViewItem tvi in tvis.OrderBy(e => ((NodeTag)e.Tag).DisplayName))
                    _mggTvChildData.Items.Add(tvi);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception excp)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                _mggTvChildData.Items.Clear();
                _mggTvChildData.Items.Add(CreateExceptionTreeItem(@"Error loading Child Objects from salesforce", excp));
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
            }
        }

        private async void HandleTreeItemExpand(object sender, System.Windows.RoutedEventArgs e)
        {
            // Marks the event handled so the bubbling Expanded event stops at the tree.
            e.Handled = true;
            if (e.OriginalSource is System.Windows.Controls.TreeViewItem expandedItem)
            {
                // Folders are matched by reference against the stored items, not by header text.
                if (expandedItem == _mggTvChildData)
                    await LoadChildRelationsAsync();
                else if (expandedItem == _mggTvParentMetaData)
                    await ExpandMetadataDataItemsFolder();
                else
                {
                    // Any other expanded item is assumed to carry a NodeTag; only tags reporting
                    // IsParent load further levels.
                    var selectedComposite = (NodeTag)expandedItem.Tag;
                    if (selectedComposite.IsParent())
                    {
                        // Depths 1 to 4 load another level; a node at depth 5 shows a message
                        // instead of describing again.
                        if (selectedComposite.GetDepth() < 5)
                            await ExpandParentDataItem(expandedItem, selectedComposite);
                        else
                        {
                            expandedItem.Items.Clear();
                            expandedItem.Items.Add(CreateTreeViewDummyItem(@"Cannot go deeper than 5 levels, too complicated to display..."));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a dotted path by walking up the tree and prepending each ancestor's relationship
        /// name. Example: expanding "Account" under the folder with relation "Owner" gives "Owner",
        /// then "Account.Owner"; the next parent is the folder, so it stops. It also stops when an
        /// item's Parent is not a TreeViewItem.
        /// </summary>
        private void BuildRelationshipNames(System.Windows.Controls.TreeViewItem lastTvi, ref string relationName)
        {
            if (lastTvi != null)
            {
                if (lastTvi != _mggTvParentMetaData)
                {
                    var composite = (NodeTag)lastTvi.Tag;
                    relationName = composite.GetRelationshipName() + @"." + relationName;
                    BuildRelationshipNames(lastTvi.Parent as System.Windows.Controls.TreeViewItem, ref relationName);
                }
            }
        }

        /// <summary>
        /// Expands one parent node: describes that node's object and adds its parent relationships
        /// one level deeper.
        /// </summary>
        private async System.Threading.Tasks.Task ExpandParentDataItem(System.Windows.Controls.TreeViewItem expandedItem, NodeTag selectedComposite)
        {
            NodeTag itemTag = (NodeTag)expandedItem.Tag;
            try
            {
                // Cancels any other expansion load in flight before starting this one.
                _mconnectCancelSource.Cancel();
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                BusyIndicator.Show("Loading Child Objects from Salesforce...", null, System.Windows.Window.GetWindow(this));
                _mconnectCancelSource = new System.Threading.CancellationTokenSource();
                var result = await _mSfOe.DescribeObject(itemTag.ObjectName, true, _mconnectCancelSource.Token);
                System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> tvis = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>();
                expandedItem.Items.Clear();
                // The "none found" message is shown only for tags reporting IsParent; otherwise
                // the loop below runs over ParentRelationships as is.
                if (itemTag.IsParent() && Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(result.ParentRelationships))
                    expandedItem.Items.Add(CreateTreeViewDummyItem(@"No Parent Objects were found. (more of a precedents)"));
                else
                {
                    foreach (Morph.DataDrivers.Salesforce.SoqlRelationship relation in result.ParentRelationships)
                    {
                        foreach (string qualifiedName in relation.QualifiedObjectNames)
                        {
                            string relationName = relation.RelationshipName;
                            BuildRelationshipNames(expandedItem, ref relationName);
                            // The second argument is the bare relationship name, the third the
                            // full dotted path built above.
                            var composite = new NodeTag(qualifiedName, relation.RelationshipName, relationName, true, false);
                            // Depth is one more than the expanded node's, which the depth check in
                            // HandleTreeItemExpand compares against 5.
                            composite.SetDepth(selectedComposite == null ? 0 : selectedComposite.GetDepth() + 1);
                            System.Windows.Controls.TreeViewItem tvi = CreateTreeViewItem(composite.DisplayName, null, composite);
                            tvi.Items.Add(CreateTreeViewDummyItem());
                            tvis.Add(tvi);
                        }
                    }
                }
                foreach (System.Windows.Controls.TreeViewItem tvi in tvis.OrderBy(e => ((NodeTag)e.Tag).DisplayName))
                    expandedItem.Items.Add(tvi);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception excp)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                expandedItem.Items.Clear();
                expandedItem.Items.Add(CreateExceptionTreeItem(@"Error loading Parent Objects from salesforce", excp));
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
            }
        }

        /// <summary>
        /// Cancels both the selection describe and any expansion load; their catch blocks swallow
        /// the cancellation and their finally blocks clear the cursor and busy indicator.
        /// </summary>
        public void CancelPendingLoads()
        {
            _mcancelSource?.Cancel();
            _mconnectCancelSource?.Cancel();
        }

        #endregion Main
    }
}
