/*
 * A WPF control for editing a collection of typified text pairs, with one row per pair in ctlItems
 * and two parameter editors per row, named Item1 and Item2. The Items property binds the
 * collection as the ItemsSource. Whenever row containers are generated, every row's editors are
 * configured from the Container, AllowList, ListTypeText, TextValues and AllowFirstValue. The add,
 * remove and reorder buttons change the collection, and edits in either editor do too; each of
 * these raises PropertyChanged. Validate checks the pairs in order and stops at the first blank
 * required value.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for TypifiedTextPairCollectionControl.xaml
    /// </summary>
    internal partial class TypifiedTextPairCollectionControl : UserControl
    {
        /// <summary>
        /// Backing field for TextValues. It is read while row editors are configured, so the setter
        /// must rebind the rows for a new value to reach existing rows.
        /// </summary>
        private IEnumerable<string> _textValues;

        /// <summary>
        /// If this stays empty, the editors keep their own list option text and receive no list
        /// values, even when AllowList is true.
        /// </summary>
        public string ListTypeText { get; set; } = string.Empty;


        public TypifiedTextPairCollectionControl()
        {
            InitializeComponent();

            // The status handler configures editors once row containers exist. The collection
            // handler keeps the reorder button in step with the row count.
            ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
        }

        public ActionContainer Container { get; set; }

        public bool AllowList { get; set; }

        public bool AllowFirstValue { get; set; }

        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Without a Container there is no project path to hand out, so the rows are left
            // unconfigured.
            if (Container == null)
            {
                return;
            }

            // The generator also reports other statuses, such as GeneratingContainers. Only
            // ContainersGenerated guarantees that the editors can be found, and every row is then
            // reconfigured, not just new ones.
            if (ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (TypifiedTextPair item in ctlItems.Items)
                {
                    var uiItem1 = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlItems, item, "Item1", true);

                    uiItem1.SetFilePath(Container.GetProjectFilePath());

                    // Whether the list option is hidden or filled follows the same rule for both
                    // editors of the row.
                    if (!AllowList)
                    {
                        uiItem1.HideListOption();
                    }
                    else if (!string.IsNullOrEmpty(ListTypeText))
                    {
                        uiItem1.ListOptionText = ListTypeText;
                        uiItem1.SetListValues(TextValues);
                    }

                    if (!AllowFirstValue)
                    {
                        uiItem1.HideFilterOption();
                    }
                    else
                    {
                        // Column names come from the action's first input. When Container.Action
                        // is null, null is passed.
                        uiItem1.LoadColumnNames(Container?.Action?.FirstInput);
                    }

                    var uiItem2 = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlItems, item, "Item2", true);

                    uiItem2.SetFilePath(Container.GetProjectFilePath());

                    if (!AllowList)
                    {
                        uiItem2.HideListOption();
                    }
                    else if (!string.IsNullOrEmpty(ListTypeText))
                    {
                        uiItem2.ListOptionText = ListTypeText;
                        uiItem2.SetListValues(TextValues);
                    }

                    if (!AllowFirstValue)
                    {
                        uiItem2.HideFilterOption();
                    }
                    else
                    {
                        uiItem2.LoadColumnNames(Container?.Action?.FirstInput);
                    }
                }
            }
        }

        private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change the count that decides reorder availability. Rebinding
            // ItemsSource is covered by the Items setter, which calls SetAvailabilityOfControls
            // itself.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                SetAvailabilityOfControls();
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Items.Add(new TypifiedTextPair());

            Container?.Resize();

            OnPropertyChanged(EventArgs.Empty);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Controls.ImageButton)sender;
            // Each remove button's Tag carries the pair of its own row, which is what gets
            // removed.
            Items.Remove((TypifiedTextPair)btn.Tag);

            Container?.Resize();

            OnPropertyChanged(EventArgs.Empty);
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            // The popup reports whether the order changed. PropertyChanged is raised only in that
            // case, so a cancelled or unchanged reorder stays silent.
            bool anyChanges = ListReorderDialog<TypifiedTextPair>.OpenItemCollectionReorderPopup(Items,
                                "",
                                null,
                                ReorderButtonText,
                                null,
                                null,
                                Window.GetWindow(this));
            if (anyChanges)
            {
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlItem1_TypeOrValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        private void ctlItem2_TypeOrValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// An empty collection returns true. For example, with pairs ("a", Text "") then ("", Text
        /// "b"), the check fails on the first pair's Item2. The second pair is never reached.
        /// </summary>
        public bool Validate(Action beforeMessageCallback = null)
        {
            foreach (TypifiedTextPair item in Items)
            {
                if (string.IsNullOrWhiteSpace(item.Item1.Value))
                {
                    // The callback runs before focusing and the message, so a caller can first
                    // make the control visible.
                    beforeMessageCallback?.Invoke();

                    ControlsUtil.FocusItemControl(ctlItems, item, "Item1");

                    MessageDialogs.ShowError(Localizer.Localize("__e("), this);

                    return false;
                }
                else if (item.Item2.Type == TypifiedTextType.Text && string.IsNullOrWhiteSpace(item.Item2.Value))
                {
                    beforeMessageCallback?.Invoke();

                    ControlsUtil.FocusItemControl(ctlItems, item, "Item2");

                    MessageDialogs.ShowError(Localizer.Localize("__e("), this);

                    return false;
                }
            }

            return true;
        }

        private void SetAvailabilityOfControls()
        {
            // Reordering needs at least two rows, so a count of 0 or 1 disables the button.
            btnReorder.IsEnabled = ctlItems.Items.Count > 1;
        }

        public TypifiedTextPairCollection Items
        {
            get { return (TypifiedTextPairCollection)ctlItems.ItemsSource; }
            set
            {
                // Clearing first forces new containers even when the same collection is assigned
                // again. StatusChanged then reconfigures every editor.
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = value;

                SetAvailabilityOfControls();
            }
        }
        public string AddButtonText
        {
            get { return btnAdd.Text; }
            set { btnAdd.Text = value; }
        }
        public string ReorderButtonText
        {
            // The reorder text is kept as the button's tooltip and also passed to the reorder
            // popup. If the tooltip is not a string, null is returned.
            get { return btnReorder.ToolTip as string; }
            set { btnReorder.ToolTip = value; }
        }

        public string Header1
        {
            get { return tbHeader1.Text; }
            set { tbHeader1.Text = value; }
        }

        public string Header2
        {
            get { return tbHeader2.Text; }
            set { tbHeader2.Text = value; }
        }

        public bool ShowHeader
        {
            get { return grdHeader.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, grdHeader); }
        }

        public IEnumerable<string> TextValues
        {
            get { return _textValues; }
            set
            {
                _textValues = value;

                // Rebinding the current collection regenerates the rows, so SetListValues runs
                // again with the new values.
                var items = Items;
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = items;
            }
        }

        /// <summary>
        /// A plain EventHandler, raised with empty arguments on any user change, without naming a
        /// property.
        /// </summary>
        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
