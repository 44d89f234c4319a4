/*
 * Builds a tree for one object: a root node for the object itself, plus incoming and outgoing
 * relationship headers whose children are loaded only when they are expanded. Every expansion
 * passes through OnItemExpanded, which asks the explorer's DescribeObject for a descriptor and
 * turns each relationship's qualified names into sorted child nodes tagged with QualifiedObject.
 * Outgoing nodes get a blank child so they can be expanded again, up to a rank limit. Selecting a
 * tagged node describes that object and raises FieldsRequested with its field names, while an
 * untagged node or an empty selection raises it with nulls. One cancellation source serves
 * selections and another serves all loads, so a newer request cancels an older one and CancelLoads
 * cancels both. Initialize must run first, because it sets the explorer and the nodes that every
 * other method uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.DataDrivers.Salesforce;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views

{
    /// <summary>
    /// The tree view for the SalesforceObjectExplorer. Shows Outgoing and Incoming SOQL relationship objects off the current. Selecting an object requests its fields.
    /// </summary>
    internal sealed class SalesforceObjectTree : ItemTreeView
    {
        /// <summary>
        /// Set by Initialize; every load and selection describes objects through it.
        /// </summary>
        private SalesforceObjectExplorer explorer;
        private TreeViewItem rootItem;
        /// <summary>
        /// Compared by identity in OnItemExpanded and PrependRelationshipPath; the latter stops
        /// walking up when it reaches this header.
        /// </summary>
        private TreeViewItem outgoingItem;
        private TreeViewItem incomingItem;
        /// <summary>
        /// Belongs to the latest selection; OnSelectedItemChanged compares it with its own local
        /// source to decide whether it still owns the wait cursor and dialog.
        /// </summary>
        private CancellationTokenSource selectionCancellation;
        /// <summary>
        /// Shared by LoadChildrenAsync, LoadParentsAsync and ExpandNodeAsync, so starting any load
        /// cancels whichever load is in flight, even one in another branch.
        /// </summary>
        private CancellationTokenSource loadCancellation;
        /// <summary>
        /// Both header loads describe this name rather than a node tag.
        /// </summary>
        private string objectName = string.Empty;

        // ........................................................................................

        public event ObjectEventHandler<Tuple<QualifiedObject, List<string>>> FieldsRequested;

        // ........................................................................................

        public void Initialize(string name, SalesforceObjectExplorer objectExplorer)
        {

            objectName = name;

            explorer = objectExplorer;

            // The root tag has empty relationship strings and both flags false; selecting the root
            // requests the root object's own fields.
            rootItem = CreateImageItem(objectName, null, new QualifiedObject(objectName, string.Empty, string.Empty, false, false), false, null, false);

            // Headers carry null tags, so selecting one raises FieldsRequested with nulls instead
            // of describing anything.
            incomingItem = CreateImageItem(ResourceStrings.ResolveString(548634642), null, null, false, null, false);
            // The blank child makes the expand caret show before anything is loaded; a completed
            // or failed load clears it.
            incomingItem.Items.Add(CreateBlankItem());

            outgoingItem = CreateImageItem(ResourceStrings.ResolveString(548634686), null, null, false, null, false);
            outgoingItem.Items.Add(CreateBlankItem());

            AddItems(new TreeViewItem[] { rootItem, incomingItem, outgoingItem });
            // One handler on the tree catches Expanded as it bubbles up from items at any depth,
            // so nested nodes also reach OnItemExpanded.
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(OnItemExpanded));
        }

        // ........................................................................................

        protected override async void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            CancellationTokenSource cts = null;

            try
            {

                // Cancels the previous selection's describe through its token, so an older
                // selection does not raise FieldsRequested after a newer one.
                selectionCancellation?.Cancel();

                // A null selection or an untagged header tells listeners to clear by raising
                // FieldsRequested with a null object and null fields.
                if (GetSelectedItem() == null || GetSelectedItem().Tag == null)
                {
                    RaiseFieldsRequested(null, null);
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548637904), null, Window.GetWindow(this), 250);
                QualifiedObject tag = (QualifiedObject) GetSelectedItem().Tag;
                // The local copy lets finally tell whether a newer selection replaced
                // selectionCancellation during the await.
                cts = new CancellationTokenSource();
                selectionCancellation = cts;
                var descriptor = await explorer.DescribeObject(tag.ObjectName, true, selectionCancellation.Token);
                RaiseFieldsRequested(tag, descriptor.FieldNames);
            }
            catch (OperationCanceledException)
            {
                // swallow 
            }
            catch (Exception ex)
            {
                // The error path resets the cursor and closes the dialog before showing the
                // message, so the error is not shown under the blocking dialog.
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548650776) + ex.Message, this);
            }
            finally
            {
                // Cleanup runs only for the current selection, or for one that returned before
                // creating a source. Example: select A, then B before A finishes; A's finally sees
                // B's source and skips cleanup, leaving B's cursor and dialog in place.
                if (cts == null || selectionCancellation == cts)
                {
                    Mouse.OverrideCursor = null;
                    DialogLauncher.OnDialogClosed();
                }
            }
        }

        // ........................................................................................

        // Incoming relationships - load 1st level only
        protected async Task LoadChildrenAsync()
        {
            try
            {
                // Cancels any load still running, including one for the other header or a nested
                // node.
                loadCancellation?.Cancel();
                Mouse.OverrideCursor = Cursors.Wait;
                DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548634930), null, Window.GetWindow(this), 250);
                loadCancellation = new CancellationTokenSource();
                // Describes the root object by name, so the incoming and outgoing loads fetch the
                // same descriptor.
                var descriptor = await explorer.DescribeObject(objectName, true, loadCancellation.Token);
                var items = new List<TreeViewItem>();

                // Clearing after the await means a cancelled load leaves the previous children,
                // such as the blank item, untouched.
                incomingItem.Items.Clear();

                // A null or empty list yields a single placeholder; items stays empty, so the sort
                // below adds nothing more.
                if (CollectionUtil.IsListNullOrEmpty(descriptor.ChildRelationships))
                    incomingItem.Items.Add(CreatePlaceholderItem(ResourceStrings.ResolveString(548634844)));
                else
                {
                    foreach (var relationship in descriptor.ChildRelationships)
                    {
                        // One node per qualified name, so a relationship with two names gives two
                        // sibling nodes with the same relationship name.
                        foreach (var qualifiedName in relationship.QualifiedObjectNames)
                        {
                            // Incoming nodes get flags false and true and no blank child, so they
                            // show no expand caret.
                            var obj = new QualifiedObject(qualifiedName, relationship.RelationshipName, relationship.RelationshipName, false, true);
                            var item = CreateImageItem(obj.DisplayName, null, obj, false, null, false);
                            items.Add(item);
                        }
                    }
                }

                // The cast is valid because every node built above has a QualifiedObject tag; the
                // sort orders siblings by DisplayName.
                items = new List<TreeViewItem>(from TreeViewItem item in items
                                            orderby ((QualifiedObject)item.Tag).DisplayName
                                            select item);
                foreach (var item in items)
                    incomingItem.Items.Add(item);
            }
            catch (OperationCanceledException)
            {
                // swallow 
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
                incomingItem.Items.Clear();
                incomingItem.Items.Add(CreateErrorItem(ResourceStrings.ResolveString(548634868), ex));
            }
            finally
            {
                // Cleanup repeats here so that the success and cancellation paths also reset the
                // cursor and close the dialog.
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
            }
        }

        // ........................................................................................

        // Outgoing Relationships - load 1st level only
        private async Task LoadParentsAsync()
        {
            try
            {
                loadCancellation?.Cancel();
                Mouse.OverrideCursor = Cursors.Wait;
                DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548634930), null, Window.GetWindow(this), 250);
                loadCancellation = new CancellationTokenSource();
                var descriptor = await explorer.DescribeObject(objectName, true, loadCancellation.Token);
                var items = new List<TreeViewItem>();

                outgoingItem.Items.Clear();

                if (CollectionUtil.IsListNullOrEmpty(descriptor.ParentRelationships))
                    outgoingItem.Items.Add(CreatePlaceholderItem(ResourceStrings.ResolveString(548634766)));
                else
                {
                    foreach (var relationship in descriptor.ParentRelationships)
                    {
                        foreach (var qualifiedName in relationship.QualifiedObjectNames)
                        {
                            // The flags are true and false, the opposite of incoming nodes; rank 1
                            // marks the first level under the outgoing header and is the starting
                            // point for the depth limit.
                            var obj = new QualifiedObject(qualifiedName, relationship.RelationshipName, relationship.RelationshipName, true, false);
                            obj.SetRank(1);
                            var item = CreateImageItem(obj.DisplayName, null, obj, false, null, false);
                            // add dummy callback obj so that the Expand caret shows
                            item.Items.Add(CreateBlankItem());
                            items.Add(item);
                        }
                    }
                }

                items = new List<TreeViewItem>(from TreeViewItem item in items
                                            orderby ((QualifiedObject)item.Tag).DisplayName
                                            select item);
                foreach (var item in items)
                    outgoingItem.Items.Add(item);
            }
            catch (OperationCanceledException)
            {
                // swallow 
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
                outgoingItem.Items.Clear();
                // On failure the header shows a single error node in place of any partial
                // children.
                outgoingItem.Items.Add(CreateErrorItem(ResourceStrings.ResolveString(548634789), ex));
            }
            finally
            {
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
            }
        }

        // ........................................................................................

        private async void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops it at this tree, so handlers above the tree do not
            // see it.
            e.Handled = true;
            // OriginalSource is the item actually expanded, not the tree that caught the bubbled
            // event.
            var isIncomingOrOutgoingRelationshipTVI = (e.OriginalSource as TreeViewItem);
            if (isIncomingOrOutgoingRelationshipTVI != null)
            {
                if (isIncomingOrOutgoingRelationshipTVI == incomingItem)
                {
                    await LoadChildrenAsync();
                }
                else if (isIncomingOrOutgoingRelationshipTVI == outgoingItem)
                {
                    await LoadParentsAsync();
                }
                else
                {
                    // Fetching relationships at next level
                    var tviRel = (QualifiedObject)isIncomingOrOutgoingRelationshipTVI.Tag;
                    // Only tags for which IsSystem returns true are expanded further; the children
                    // of any other node are left as they are.
                    if (tviRel.IsSystem())
                    {
                        // Ranks go 1, 2, 3 and so on downwards. Expanding a rank-4 node loads
                        // rank-5 children, and expanding one of those shows this placeholder
                        // instead of loading.
                        if (tviRel.GetRank() >= 5) // NO MORE than 5 levels
                        {
                            isIncomingOrOutgoingRelationshipTVI.Items.Clear();
                            isIncomingOrOutgoingRelationshipTVI.Items.Add(CreatePlaceholderItem(ResourceStrings.ResolveString(548634750)));
                        }
                        else
                            await ExpandNodeAsync(isIncomingOrOutgoingRelationshipTVI, tviRel);
                    }

                }
            }
        }


        // ........................................................................................

        private async Task ExpandNodeAsync(TreeViewItem node, QualifiedObject parentNode)
        {
            // The node's tag gives the object to describe; parentNode is the same tag passed in by
            // OnItemExpanded and supplies the rank.
            var tag = (QualifiedObject)node.Tag;
            try
            {
                loadCancellation.Cancel();
                Mouse.OverrideCursor = Cursors.Wait;
                DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548634930), null, Window.GetWindow(this), 250);
                loadCancellation = new CancellationTokenSource();
                var descriptor = await explorer.DescribeObject(tag.ObjectName, true, loadCancellation.Token);
                var items = new List<TreeViewItem>();

                // Cleared after the await, so a cancelled load keeps the blank child and can be
                // retried by expanding again.
                node.Items.Clear();

                if (tag.IsSystem() && CollectionUtil.IsListNullOrEmpty(descriptor.ParentRelationships))
                    node.Items.Add(CreatePlaceholderItem(ResourceStrings.ResolveString(548634766)));
                else
                {
                    foreach (var relationship in descriptor.ParentRelationships)
                    {
                        foreach (var qualifiedName in relationship.QualifiedObjectNames)
                        {
                            // Starts as the relationship name; PrependRelationshipPath then puts
                            // each ancestor's schema in front of it.
                            var path = relationship.RelationshipName;
                            PrependRelationshipPath(node, ref path);
                            var obj = new QualifiedObject(qualifiedName, relationship.RelationshipName, path, true, false);
                            // The child's rank is the parent's rank plus one, or 0 when parentNode
                            // is null.
                            obj.SetRank(parentNode == null ? 0 : parentNode.GetRank() + 1);
                            var item = CreateImageItem(obj.DisplayName, null, obj, false, null, false);
                            // add dummy callback obj so that the Expand caret shows
                            item.Items.Add(CreateBlankItem());
                            items.Add(item);
                        }
                    }
                }

                items = new List<TreeViewItem>(from TreeViewItem item in items
                                            orderby ((QualifiedObject)item.Tag).DisplayName
                                            select item);
                foreach (var item in items)
                    node.Items.Add(item);
            }
            catch (OperationCanceledException)
            {
                // swallow 
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
                node.Items.Clear();
                // Uses the same error text as the outgoing header, and the error node replaces the
                // node's children.
                node.Items.Add(CreateErrorItem(ResourceStrings.ResolveString(548634789), ex));
            }
            finally
            {
                Mouse.OverrideCursor = null;
                DialogLauncher.OnDialogClosed();
            }
        }

        // ........................................................................................

        private void PrependRelationshipPath(TreeViewItem item, ref string path)
        {
            // Recurses upward through Parent and stops at the outgoing header or at a parent that
            // is not a TreeViewItem. Example: expanding B under A under Outgoing for relationship
            // R gives B's schema, the separator and R, then A's schema, the separator and that.
            if (item != null && item != outgoingItem)
            {
                // The cast assumes every ancestor below the outgoing header carries a
                // QualifiedObject tag, which holds for the nodes built by LoadParentsAsync and
                // ExpandNodeAsync.
                QualifiedObject tag = (QualifiedObject)item.Tag;
                path = tag.GetSchema() + ResourceStrings.ResolveString(548617795) + path;
                PrependRelationshipPath(item.Parent as TreeViewItem, ref path);
            }
        }

        // ........................................................................................
        public void CancelLoads()
        {
            // The loads and selection swallow the resulting OperationCanceledException; because
            // the selection source is not replaced here, the cancelled selection still counts as
            // current and resets the cursor and dialog.
            selectionCancellation?.Cancel();
            loadCancellation?.Cancel();
        }

        // ........................................................................................
        protected void RaiseFieldsRequested(ObjectEventArgs<Tuple<QualifiedObject, List<string>>> args)
        {
            // With no subscribers the null-conditional invoke does nothing.
            FieldsRequested?.Invoke(this, args);
        }

        // ........................................................................................
        protected void RaiseFieldsRequested(QualifiedObject obj, List<string> fieldNames)
        {
            // Either the object or the field list may be null, as when the selection is cleared.
            RaiseFieldsRequested(new ObjectEventArgs<Tuple<QualifiedObject, List<string>>>(new Tuple<QualifiedObject, List<string>>(obj, fieldNames)));
        }
    }
}
