/*
 * A WPF user control for editing a list of TableauFilter items shown in ctlItems, with buttons to
 * add, remove and reorder filters. Each time the item containers finish generating, it finds each
 * row's child controls and sets them up: the column names from MetaDataset, the selected type hint
 * and its icon. Every user edit raises the single PropertyChanged event with empty arguments. The
 * reorder button is enabled only while more than one item is listed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using System.Collections.Generic;
using Morph.Controls;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for TableauFilterCollectionControl.xaml
    /// </summary>
    internal partial class TableauFilterCollectionControl : UserControl
    {
        public TableauFilterCollectionControl()
        {
            InitializeComponent();

            // The per-row controls exist only once the generator has built the containers, so
            // setup waits for this event rather than running when an item is added.
            ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
        }

        //-------------------------------------------------------------------------
        public MetaDataset MetaDataset { get; set; }

        //-------------------------------------------------------------------------
        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // The status passes through other states, and only ContainersGenerated means the row
            // templates can be searched.
            if (ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // Every item is visited on each generation pass, so rows set up earlier are set up
                // again; the loop assumes every item is a TableauFilter.
                foreach (TableauFilter filter in ctlItems.Items)
                {
                    //Set MetaDataset in each ctlValue, and finish off its init.

                    var ctlValue = WpfUtil.FindItemControl<Views.ParameterEditor2>(ctlItems, filter
                        , "ctlNames", true);
                    if (ctlValue != null)
                    {
                        ctlValue.HideListOption();
                        // Column names load only if MetaDataset was assigned before the containers
                        // were generated; assigning it later does not reach rows already built.
                        if (MetaDataset != null)
                        {
                            ctlValue.LoadColumnNames(MetaDataset);
                        }
                    }

                    var ctlDeclaredType = WpfUtil.FindItemControl<SelectionOptionControl>(ctlItems, filter
                        , "ctlDeclaredType", false);
                    if (ctlDeclaredType != null)
                    {
                        // The enum value is used directly as the option index, so the option order
                        // in the markup must follow the TableauFilterTypeHint values; the reverse
                        // cast is in btnTypeHint_SelectionChanged.
                        ctlDeclaredType.SelectedOptionIndex = (int) filter.TypeHint;
                    }

                    ShowTypeImage(filter);
                }
            }
        }

        //-------------------------------------------------------------------------
        private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset, Move and Replace are ignored here, which is why the Items setter updates the
            // button itself after rebinding.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                SetAvailabilityOfControls();
            }
        }

        //-------------------------------------------------------------------------
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new filter's row is set up by the StatusChanged handler once its container is
            // generated.
            Items.Add(new TableauFilter());
            OnPropertyChanged(EventArgs.Empty);
        }

        //-------------------------------------------------------------------------
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var btnRemove = (ImageButton) sender;

            // Each row's remove button carries its own filter in Tag.
            Items.Remove((TableauFilter) btnRemove.Tag);

            OnPropertyChanged(EventArgs.Empty);
        }

        //-------------------------------------------------------------------------
        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            bool didUpdate = ListReorderDialog<TableauFilter>.Show(Items, "Name", null, $@"Re-order Filters", null, null, Window.GetWindow(this));
            // The event is raised only when the dialog reports a change, so a cancelled reorder
            // stays silent.
            if (didUpdate)
            {
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        //-------------------------------------------------------------------------
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        //-------------------------------------------------------------------------
        private void btnTypeHint_SelectionChanged(object sender, EventArgs e)
        {
            var btnTypeHint = (SelectionOptionControl) sender;
            var typeHint = (TableauFilter) btnTypeHint.Tag;
            // Converting the selected index back to the enum keeps the filter in step with the
            // control; for example, index 2 becomes the third enum value.
            typeHint.TypeHint = (TableauFilterTypeHint) btnTypeHint.SelectedOptionIndex;
            ShowTypeImage(typeHint);
            OnPropertyChanged(EventArgs.Empty);
        }

        //-------------------------------------------------------------------------
        private void ctlValue_TypeOrValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        //-------------------------------------------------------------------------
        private void ShowTypeImage(TableauFilter filter)
        {
            var image = WpfUtil.FindItemControl<Image>(ctlItems, filter
                , "imgDeclaredType", false);

            if (image != null)
            {
                image.Source = TableauAssetFilterControl.GetTypeHintIcon(filter.TypeHint);
            }
        }
        
        //-------------------------------------------------------------------------
        private void SetAvailabilityOfControls()
        {
            // Reordering needs at least two items: with a count of 1 the button is disabled, and
            // with 2 it is enabled.
            btnReorder.IsEnabled = ctlItems.Items.Count > 1;
        }

        //-------------------------------------------------------------------------
        public TableauFilterCollection Items
        {
            get
            {
                return (TableauFilterCollection) ctlItems.ItemsSource;
            }
            set
            {
                // Clearing first makes the list rebuild even when the same collection instance is
                // assigned again.
                ctlItems.ItemsSource = null; //ensures any listbox refreshes.
                ctlItems.ItemsSource = value;

                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// This is a plain EventHandler rather than INotifyPropertyChanged; listeners learn only
        /// that something changed, not which property.
        /// </summary>
        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
