/*
 * Shows a Salesforce object's relationships as a lazily loaded tree with three top-level items:
 * the root object, a "children" folder and a "parents" folder. Each folder starts with a
 * placeholder child so that it can be expanded. The Expanded handler sends each expansion to a
 * loader, which calls DescribeObject on the explorer, replaces the placeholder with sorted
 * relationship nodes, and shows a wait cursor and busy indicator while it runs. Parent nodes can
 * be expanded again to walk further up, to a depth limit, and each one carries a dotted
 * relationship path built from its ancestors. Selecting a tagged node describes its object and
 * raises FieldsLoaded with the field names. Initialize must run first, because it sets the
 * explorer that every load uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.Salesforce;

namespace Views
{
    /// <summary>
    ///  A tree-like hierarchy to navigate a Salesforce object's relationships.
    /// </summary>
    internal sealed class ObjectExplorerTree : FolderTreeView
    {
        /// <summary>
        /// Set by Initialize; every relationship and field load goes through its DescribeObject.
        /// </summary>
        private  SalesforceObjectExplorer explorer;
        /// <summary>
        /// The expand handler finds the two folders by reference, and ComputeParentRelationships
        /// stops climbing when it reaches parentsNode.
        /// </summary>
        private  TreeViewItem root;
        private  TreeViewItem parentsNode;
        private  TreeViewItem childrenNode;

        /// <summary>
        /// The payload pairs the selected node's info with its field names, or is (null, null) when
        /// the selection has no tag.
        /// </summary>
        public event ObjectEventHandler<Tuple<TreeNodeInfo, List<string>>> FieldsLoaded;

        /// <summary>
        /// The object described whenever either top-level folder is expanded.
        /// </summary>
        private string rootObjectName = string.Empty;
        /// <summary>
        /// Cancelled by each new selection; the finally block in OnSelectedItemChanged also
        /// compares it by identity to tell whether the ending load is still the latest one.
        /// </summary>
        private CancellationTokenSource tokenSourceOnSelectionChanged = null;
        /// <summary>
        /// Shared by all three relationship loaders, so starting any of them cancels whichever
        /// relationship load is still running.
        /// </summary>
        private CancellationTokenSource tokenSource = null;

        /// <summary>
        ///  Builds the tree for the root object.
        /// </summary>
        public void Initialize(string rootObject, SalesforceObjectExplorer sforceExplorer)
        {
            this.rootObjectName = rootObject;
            this.explorer = sforceExplorer;

            // root
            this.root = CreateItem(
                this.rootObjectName,
                null,
                new TreeNodeInfo(rootObjectName, string.Empty,
                                 string.Empty, false, false),
                false, null, false);

            // The folder items have no Tag, so selecting one reports an empty selection rather
            // than describing an object.
            this.childrenNode = CreateItem("children", null, null, false, null, false);
            this.childrenNode.Items.Add(
                CreateEmptyItem()); // put an action node in here to trigger retrieval when clicked on

            this.parentsNode = CreateItem("parents", null, null, false, null, false);
            this.parentsNode.Items.Add(
                CreateEmptyItem()); // put an action node in here to trigger retrieval when clicked on

            this.AddItems(new[] { this.root, this.childrenNode, this.parentsNode });

            // Load relationships when a node is expanded
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(async (s, e) =>
            {
                // Marks the event handled so it is not processed again further along its route
                // once this tree has acted on it.
                e.Handled = true;
                // e.OriginalSource is the node being expanded
                var node = e.OriginalSource as TreeViewItem;

                // The folders are checked by reference before the Tag cast below, because their
                // Tag is null; nodes whose IsParent is false (the root and child relationships)
                // fall through and load nothing.
                if (node == this.childrenNode)
                    await LoadChildRelationshipsAsync();
                else if (node == this.parentsNode)
                    await DropAndLoadParents();
                else if (node != null)
                {
                    // Nodes reached here are expected to carry a TreeNodeInfo Tag, as every node
                    // built by the loaders does.
                    var nodeInfo = (TreeNodeInfo)node.Tag;
                    // DropAndLoadParents sets depth 1 and AddParentsOf adds 1 per level, so
                    // expanding a depth-4 node creates depth-5 nodes, and expanding a depth-5 node
                    // only shows this label.
                    if (nodeInfo.IsParent && nodeInfo.Depth < 5)
                        await this.AddParentsOf(node, nodeInfo);
                    else if (nodeInfo.IsParent)
                    {
                        node.Items.Clear();
                        node.Items.Add(CreateLabelItem("Max depth reached")); // stop
                    }
                }
            }));
        }

        /// <summary>
        /// Builds the path by prepending each ancestor's RelationshipName while climbing until
        /// parentsNode or a non-item parent is reached. Example: starting from "Owner" at a node
        /// "Account" that sits under "Parent" under the folder gives "Account.Owner" and then
        /// "Parent.Account.Owner".
        /// </summary>
        private void ComputeParentRelationships(TreeViewItem node, ref string path)
        {
            if (node != null && node != this.parentsNode)
            {
                var nodeInfo = (TreeNodeInfo)node.Tag;

                path = $"{nodeInfo.RelationshipName}.{path}";
                ComputeParentRelationships(node.Parent as TreeViewItem, ref path);
            }
        }

        /// <summary>
        ///  Cancels the pending loads.
        /// </summary>
        public void CancelLoads()
        {
            // Cancelled loads still run their finally blocks, which hide the busy indicator and
            // reset the cursor.
            this.tokenSourceOnSelectionChanged?.Cancel();
            this.tokenSource?.Cancel();
        }

        /// <summary>
        ///  An item on the tree was selected.
        /// </summary>
        protected override async void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);

            // Cancels the previous field load first, so a slow earlier describe cannot raise
            // FieldsLoaded after a newer selection.
            this.tokenSourceOnSelectionChanged?.Cancel();

            // If nothing is selected, report an empty selection
            if (this.GetSelectedTreeItem() == null || this.GetSelectedTreeItem().Tag == null)
            {
                RaiseFieldsLoaded(null, null);
                return;
            }

            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            BusyIndicator.Show("Retrieving fields...", null, Window.GetWindow(this), 250);

            var nodeInfo = (TreeNodeInfo)this.GetSelectedTreeItem().Tag;

            // A local reference is kept so that the finally block can tell whether a later
            // selection has replaced this source.
            var tokenSource = new CancellationTokenSource();
            this.tokenSourceOnSelectionChanged = tokenSource;
            try
            {
                var value = await this.explorer.DescribeObject(nodeInfo.ObjectName, true,
                                                                     this.tokenSourceOnSelectionChanged.Token);
                RaiseFieldsLoaded(nodeInfo, value.FieldNames);
            }
            catch (OperationCanceledException)
            {
                // cancel don't do anything
            }
            catch (Exception ex)
            {
                // The cursor and indicator are cleared before the error dialog opens; the finally
                // block may then clear them again, and doing so twice has no extra effect.
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ErrorDisplay.ShowError($"Cannot load fields. {ex.Message}", this);
            }
            finally
            {
                // Only the latest load resets the UI; a load that was replaced leaves the wait
                // state to the newer one.
                if (this.tokenSourceOnSelectionChanged == tokenSource)
                {
                    Mouse.OverrideCursor = null;
                    BusyIndicator.Hide();
                }
            }
        }

        // Adds the parents of the node's object (if any) to node
        private async Task AddParentsOf(TreeViewItem node, TreeNodeInfo nodeInfo)
        {
            // Cancels any other relationship load before this one takes over the shared token
            // source.
            this.tokenSource?.Cancel();

            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            BusyIndicator.Show("Retrieving parents...", null, Window.GetWindow(this), 250);
            this.tokenSource = new CancellationTokenSource();

            try
            {
                var describeResult = await this.explorer.DescribeObject(nodeInfo.ObjectName, true,
                                                                            this.tokenSource.Token);
                var nodes = new List<TreeViewItem>();

                // The placeholder is removed only after the describe call succeeds, so a cancelled
                // load leaves the node expandable with its placeholder in place.
                node.Items.Clear();

                if (nodeInfo.IsParent && CollectionUtil.IsListNullOrEmpty(describeResult.ParentRelationships))
                {
                    // Node with no parents
                    node.Items.Add(CreateLabelItem("No parents found"));
                }
                else
                {
                    foreach (var soqlRel in describeResult.ParentRelationships)
                    {
                        foreach (var qualifidedName in soqlRel.QualifiedObjectNames)
                        {
                            // Each child's path prefixes its own relationship with the chain of
                            // relationships above it. Example: expanding "Account" directly under
                            // the parents folder with relationship "Owner" gives "Account.Owner".
                            string finalRelationship = soqlRel.RelationshipName;
                            ComputeParentRelationships(node, ref finalRelationship);
                            var nodeInfoChild = new TreeNodeInfo(qualifidedName, soqlRel.RelationshipName,
                                                                 finalRelationship, true, false);
                            // The new node's depth is one more than the expanded node's depth,
                            // which feeds the depth check in the expand handler.
                            nodeInfoChild.Depth =
                                nodeInfo == null ? 0 : nodeInfo.Depth + 1;
                            var subNode = nodeInfoChild;
                            // Each polymorphic target in QualifiedObjectNames gets its own node
                            // that shares the same relationship name.
                            var childNode = CreateItem(subNode.DisplayName, null, subNode, false, null, false);
                            childNode.Items.Add(
                                CreateEmptyItem()); // put an action node in here to trigger retrieval when clicked on
                            nodes.Add(childNode);
                        }
                    }
                }

                // Display in order
                IOrderedEnumerable<TreeViewItem> nodesToAdd =
                    from c in nodes orderby ((TreeNodeInfo)c.Tag).DisplayName select c;
                foreach (TreeViewItem item in nodesToAdd)
                    node.Items.Add(item);
            }
            catch (OperationCanceledException)
            {
                // cancel - don't do anything
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                node.Items.Clear();
                node.Items.Add(CreateErrorItem("Cannot retrieve parents", ex));
            }
            finally
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
            }
        }

        /// <summary>
        /// Lists only one level of children of the root object; these nodes get no placeholder, so
        /// they cannot be expanded further, and their path is just the relationship name.
        /// </summary>
        protected async Task LoadChildRelationshipsAsync()
        {
            this.tokenSource?.Cancel();

            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            BusyIndicator.Show("Retrieving children...", null, Window.GetWindow(this), 250);

            this.tokenSource = new CancellationTokenSource();
            try
            {
                var describeResult = await this.explorer.DescribeObject(this.rootObjectName, true,
                                                                            this.tokenSource.Token);
                var childNodes = new List<TreeViewItem>();

                // The folder's content is rebuilt on every expansion, which replaces earlier
                // results.
                this.childrenNode.Items.Clear();

                if (CollectionUtil.IsListNullOrEmpty(describeResult.ChildRelationships))
                {
                    this.childrenNode.Items.Add(CreateLabelItem("No children found"));
                }
                else
                {
                    foreach (SoqlRelationship soqlRel in describeResult.ChildRelationships)
                    {
                        foreach (string qualifiedObjectName in soqlRel.QualifiedObjectNames)
                        {
                            var subNode = new TreeNodeInfo(qualifiedObjectName,
                                                           soqlRel.RelationshipName, soqlRel.RelationshipName, false,
                                                           true);
                            var childNode = CreateItem(subNode.DisplayName, null, subNode, false, null, false);
                            childNodes.Add(childNode);
                        }
                    }
                }

                IOrderedEnumerable<TreeViewItem> nodesToAdd =
                    from c in childNodes orderby ((TreeNodeInfo)c.Tag).DisplayName select c;
                foreach (TreeViewItem item in nodesToAdd)
                    this.childrenNode.Items.Add(item);
            }
            catch (OperationCanceledException)
            {
                // cancel - don't do anything
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                this.childrenNode.Items.Clear();
                this.childrenNode.Items.Add(CreateErrorItem("Cannot retrieve children", ex));
            }
            finally
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
            }
        }

        /// <summary>
        /// Rebuilds the first level of parents of the root object each time the folder is expanded,
        /// discarding any deeper subtrees expanded earlier.
        /// </summary>
        private async Task DropAndLoadParents()
        {
            this.tokenSource?.Cancel();

            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            BusyIndicator.Show("Retrieving parents...", null, Window.GetWindow(this), 250);
            this.tokenSource = new CancellationTokenSource();

            try
            {
                var describeResult = await this.explorer.DescribeObject(this.rootObjectName, true,
                                                                            this.tokenSource.Token);
                var nodes = new List<TreeViewItem>();

                this.parentsNode.Items.Clear();

                if (CollectionUtil.IsListNullOrEmpty(describeResult.ParentRelationships))
                {
                    this.parentsNode.Items.Add(CreateLabelItem("No parents found"));
                }
                else
                {
                    foreach (SoqlRelationship soqlRel in describeResult.ParentRelationships)
                    {
                        foreach (string qualifidedName in soqlRel.QualifiedObjectNames)
                        {
                            var subNode = new TreeNodeInfo(qualifidedName, soqlRel.RelationshipName,
                                                           soqlRel.RelationshipName, true, false);
                            // Top-level parents start at depth 1, which is the base for the depth
                            // limit applied by AddParentsOf and the expand handler.
                            subNode.Depth = 1;
                            var childNode = CreateItem(subNode.DisplayName, null, subNode, false, null, false);
                            childNode.Items.Add(
                                CreateEmptyItem()); // put an action node in here to trigger retrieval when clicked on
                            nodes.Add(childNode);
                        }
                    }
                }

                IOrderedEnumerable<TreeViewItem> nodesToAdd =
                    from c in nodes orderby ((TreeNodeInfo)c.Tag).DisplayName select c;
                foreach (TreeViewItem item in nodesToAdd)
                    this.parentsNode.Items.Add(item);
            }
            catch (OperationCanceledException)
            {
                // cancel - don't do anything
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                this.parentsNode.Items.Clear();
                this.parentsNode.Items.Add(CreateErrorItem("Cannot retrieve parents", ex));
            }
            finally
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
            }
        }

        protected void RaiseFieldsLoaded(ObjectEventArgs<Tuple<TreeNodeInfo, List<string>>> args)
        {
            // Handlers run on the calling thread, which is the UI thread when the call comes from
            // selection.
            FieldsLoaded?.Invoke(this, args);
        }

        protected void RaiseFieldsLoaded(TreeNodeInfo nodeInfo, List<string> fields)
        {
            // Wraps the node info and field list in a tuple; either value may be null when there
            // is no selection.
            RaiseFieldsLoaded(new ObjectEventArgs<Tuple<TreeNodeInfo, List<string>>>(new Tuple<TreeNodeInfo, List<string>>(
                                                                                          nodeInfo, fields)));
        }
    }
}
