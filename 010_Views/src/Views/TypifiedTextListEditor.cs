/*
 * Edits a list of TypifiedText entries bound through itemsList.ItemsSource, with an add button and
 * per-item remove buttons. Once item containers are generated, each item's ParameterEditor2
 * receives column names from the MetaDataset and shows or hides its list option according to
 * ExpandItems. The add button's enabled state follows MaxItems and is refreshed on collection
 * changes and in SetItems. Edits raise the private Changed event, which callers reach through
 * AddChangedListener and RemoveChangedListener.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class TypifiedTextListEditor : UserControl
    {
        /// <summary>
        /// Read each time containers are generated, so a new dataset reaches editors only at the
        /// next generation.
        /// </summary>
        private MetaDataset metaDataset;
        private bool expandItems;
        /// <summary>
        /// Zero or a negative value means no limit on the item count.
        /// </summary>
        private int maxItems;
        private string itemCaption = ResourceStrings.ResolveString(548617303);

        public TypifiedTextListEditor()
        {
            InitializeComponent();
            itemsList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)itemsList.Items).CollectionChanged += (sender, e) =>
            {
                // Add, Remove and Reset change the count compared against MaxItems, so other
                // collection actions leave the add button as it is.
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove
                    || (e.Action == NotifyCollectionChangedAction.Reset && GetItems() != null))
                {
                    UpdateAddButton();
                }
            };
        }

        private event EventHandler Changed;

        public event EventHandler ItemAdded;

        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        public void SetMetaDataset(MetaDataset dataset)
        {
            metaDataset = dataset;
        }

        public bool ExpandItems
        {
            get { return expandItems; }
            set { expandItems = value; }
        }

        public int MaxItems
        {
            get { return maxItems; }
            set { maxItems = value; }
        }

        public string ItemCaption
        {
            get { return itemCaption; }
            set { itemCaption = value; }
        }

        public string InputText
        {
            get { return addButton.Text; }
            set { addButton.Text = value; }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Intermediate generator states are ignored; editors exist only once containers are
            // generated.
            if (itemsList.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            foreach (TypifiedText item in itemsList.Items)
            {
                // Finds the named ParameterEditor2 inside the container generated for this item;
                // null if absent.
                ParameterEditor2 editor = WpfUtil.FindItemControl<ParameterEditor2>(itemsList, item, ResourceStrings.ResolveString(548643059), true);
                if (editor != null)
                {
                    editor.LoadColumnNames(GetMetaDataset());
                    if (ExpandItems)
                    {
                        editor.ShowListOption();
                    }
                    else
                    {
                        editor.HideListOption();
                    }
                }
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // New entries start as plain text. SetItems must have supplied a collection first,
            // since GetItems returns null otherwise.
            GetItems().Add(new TypifiedText(TypifiedTextType.Text));
            OnItemAdded(EventArgs.Empty);
            OnChanged(EventArgs.Empty);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            // Each remove button's Tag holds the TypifiedText it belongs to.
            GetItems().Remove((TypifiedText)button.Tag);
            OnItemAdded(EventArgs.Empty);
            OnChanged(EventArgs.Empty);
        }

        private void ParameterEditor_Changed(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void UpdateAddButton()
        {
            if (MaxItems > 0)
            {
                // With MaxItems 3, a count of 2 leaves the button enabled and a count of 3
                // disables it.
                WpfUtil.EnableControls(GetItems().Count < MaxItems, addButton);
                return;
            }
            WpfUtil.EnableControls(true, addButton);
        }

        public TypifiedTextCollection GetItems()
        {
            // Null until SetItems supplies a collection; the cast requires the source to be a
            // TypifiedTextCollection.
            return (TypifiedTextCollection)itemsList.ItemsSource;
        }

        public void SetItems(TypifiedTextCollection items)
        {
            // Clearing the source first forces a rebind, and so new containers, even when the same
            // collection instance is passed again.
            itemsList.ItemsSource = null;
            itemsList.ItemsSource = items;
            UpdateAddButton();
        }

        public void AddChangedListener(EventHandler handler)
        {
            Changed += handler;
        }

        public void RemoveChangedListener(EventHandler handler)
        {
            Changed -= handler;
        }

        /// <summary>
        /// Raised after add, remove and any edit reported by an item's parameter editor.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        protected void OnItemAdded(EventArgs e)
        {
            ItemAdded?.Invoke(this, e);
        }
    }
}
