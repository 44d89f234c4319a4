/*
 * Shows issues in a list, decorates each generated row with its attachments, and turns selection
 * changes or double-clicks into an IssueSelected event that carries the issue. When item
 * containers finish generating, each row is filled in: a single attachment appears as a clickable
 * label, and several appear as hyperlinks in a combo. Clicking either one passes the attachment to
 * OpenAttachment. Depending on its subtype, that method opens a catalog item or a web link, or
 * shows a folder in the file manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for IssueListView.xaml
    /// </summary>
    internal sealed partial class IssueListView : IssueListBase
    {
        #region <Events>

        /// <summary>
        /// Raised with the issue when the selection changes to an issue or a row is double-clicked.
        /// It is not raised when the selection clears.
        /// </summary>
        public event ObjectEventHandler<Issue> IssueSelected;

        #endregion

        #region <Construction i.e. Ctors etc.>

        public IssueListView()
        {
            InitializeComponent();
            ItemContainerGenerator.StatusChanged += (d, e) =>
            {
                // StatusChanged fires on other transitions too, so rows are touched only once
                // containers exist. This can run again whenever the list regenerates them.
                if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach(IssueListItem item in Items)
                    {
                        ListViewItem listViewItem = (ListViewItem)ItemContainerGenerator.ContainerFromItem(item);
                        // An item with no realized row returns no container and is skipped.
                        if (listViewItem != null)
                        {
                            ImageLabel attachmentTextBlock = WpfUtil.FindElementByName<ImageLabel>(listViewItem, "attachments_TextBlock");
                            AttachmentCommandBar attachmentToolTipControl = WpfUtil.FindElementByName<AttachmentCommandBar>(listViewItem, "attachments_ToolTip");
                            if (attachmentTextBlock == null || attachmentToolTipControl == null)
                                return;
                            // With zero attachments both elements are hidden. With one, only the
                            // label shows, and with two or more, only the combo bar shows.
                            WpfUtil.SetVisibility(item.Issue().Attachments.Count == 1, attachmentTextBlock);
                            WpfUtil.SetVisibility(item.Issue().Attachments.Count > 1, attachmentToolTipControl);

                            if (item.Issue().Attachments.Count == 1)
                            {
                                attachmentTextBlock.Text = item.Issue().Attachments[0].DisplayName;
                                // The Tag holds the attachment so that OnAttachment_MouseDown can
                                // open it from the label.
                                attachmentTextBlock.Tag = item.Issue().Attachments[0];
                            }
                            else if (item.Issue().Attachments.Count > 1)
                            {
                                // Clearing first stops hyperlinks from piling up when the handler
                                // runs again for the same row.
                                attachmentToolTipControl.toolTipComboBox.Items.Clear();
                                foreach (var attachment in item.Issue().Attachments)
                                {
                                    attachmentToolTipControl.toolTipComboBox.Items.Add(ControlFactory.Create_Hyperlink(
                                        attachment.DisplayName, null, null, attachment, (_,f) =>
                                        {
                                            // The click expects its sender to be an
                                            // AttachmentMenuItem whose Tag is the attachment.
                                            var ia = (IssueAttachment) ((AttachmentMenuItem) _).Tag;
                                            OpenAttachment(ia);
                                        }));
                                }
                            }
                        }
                    }

                }



            };
        }

        #endregion

        #region <Methods>

        private void OnAttachment_MouseDown(object d, RoutedEventArgs e)
        {
            IssueAttachment attachment = (IssueAttachment)((ImageLabel)d).Tag;
            OpenAttachment(attachment);
        }

        private async void OpenAttachment(IssueAttachment attachment)
        {
            // Dispatch is by attachment subtype. Any other subtype, or a missing id, URL or path,
            // does nothing.
            switch (attachment)
            {
                case IssueAttachment.CatalogAssetReference catalogAssetReference:
                    {
                        if (catalogAssetReference.Id != null)
                            WorkspaceControl2.OpenItemByIdAsync(catalogAssetReference.Id.Value);
                    }
                    break;
                case IssueAttachment.WebLinkReference webLinkReference:
                    {
                        if (!string.IsNullOrEmpty(webLinkReference.Url))
                            Launcher.OpenHyperLink(webLinkReference.Url, null);
                    }
                    break;
                case IssueAttachment.FolderReference folderReference:
                    {
                        if (!string.IsNullOrEmpty(folderReference.Path))
                        {
                            // The app switches to file-manager mode before the folder navigation
                            // is awaited.
                            AppHost.MorphAppControl().AppMode = AppMode.FileManager;
                            await AppHost.MorphAppControl().FileManagerAppControl.NavigateToFolder(folderReference.Path);
                        }
                    }
                    break;

            }
        }

        protected override void OnSelectedItemChanged(object d)
        {
            base.OnSelectedItemChanged(d);
            // A cleared selection raises nothing, so subscribers never get a null issue from this
            // path.
            if (SelectedIssue() != null)
                RaiseIssueSelected(SelectedIssue());
        }

        private void OnListViewItem_MouseDoubleClick(object d, RoutedEventArgs e)
        {
            // The row's Tag is read as the list item. Any other Tag gives null, and no event is
            // raised.
            var sender = ((ColumnMessageBlock) d).Tag as IssueListItem;

            if (sender != null)
                RaiseIssueSelected(sender.Issue());

        }

        protected void RaiseIssueSelected(Issue issue)
        {
            IssueSelected?.Invoke(this, new ObjectEventArgs<Issue>(issue));
        }

        #endregion

        #region <Back Door>
        public Issue SelectedIssue()
        {
            IssueListItem issue = SelectedItem as IssueListItem;
            return issue?.Issue();
        }

        public List<Issue> GetSelectedIssues()
        {
            // Cast throws if any selected item is not an IssueListItem. With no selection the
            // result is an empty list.
            return SelectedItems.Cast<IssueListItem>().Select(x=>x.Issue()).ToList();
        }

        public bool HasSingleSelection()
        {
            return SelectedItems.Count == 1;
        }
        
        public bool HasSelection()
        {
            return SelectedItems.Count > 0;
        }
        #endregion
    }
}
