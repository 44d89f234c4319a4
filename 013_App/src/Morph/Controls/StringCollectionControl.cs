/*
 * Edits a StringCollection as a stack of rows, each a text box with a remove button, above an add
 * button. Row i always stands for item i, so clicks and edits find the item by the row's position
 * among the DockPanel rows. The control's own add, remove and edit handlers detach from
 * CollectionChanged while they change the collection, so only outside changes trigger Refresh,
 * which rebuilds every row. Validate checks the required count, blank entries and duplicates in
 * that order. Add and remove raise ItemsChanged, while typing raises PropertyChanged.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Util;

using StringCollection = Morph.CSContracts.StringCollection;

namespace Morph.Controls
{
    internal class StringCollectionControl : UserControl
    {
        private Grid _grid;
        private ImageTextButton _btnAdd;
        private StackPanel _pnlItems = new StackPanel();
        /// <summary>
        /// Starts empty; the Items setter swaps in the caller's own collection instance and
        /// attaches to its CollectionChanged.
        /// </summary>
        private StringCollection _items = new StringCollection();

        public StringCollectionControl()
        {
            _grid = new Grid();
            _grid.AddGridRows(new[] { GridLength.Auto, GridLength.Auto });
            Content = _grid;

            _pnlItems.AddToGrid(_grid, 0, 0);

            // Sits in the second of the grid's two auto-sized rows, below the item list.
            _btnAdd = ControlFactories.CreateImageTextButton("Add more values", ResourceHelper.GetImageSource("Add"), null, 25, 16, 16, new Thickness(0, 3, 0, 3), HorizontalAlignment.Center, VerticalAlignment.Center, null, btnAdd_Click);
            _btnAdd.AddToGrid(_grid, 0, 1);

            // The collection is empty at this point, so this creates no rows and only applies the
            // MaxCount rule to the add button.
            Refresh();
        }

        public bool IsRequired
        {
            get;
            set;
        } = true;

        public bool AllowDuplicates
        {
            get;
            set;
        } = true;

        public bool AllowEmpty
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Rebuilds every row from the collection, which discards the existing text boxes;
        /// afterwards focus rests on the last row's text box.
        /// </summary>
        public void Refresh()
        {
            _pnlItems.Children.Clear();

            foreach (string item in _items)
                AddItem(item);

            SetAvailabilityOfControls();
        }

        private void AddItem(string text)
        {
            // The remove button is added first and docked right, so the text box, as last child,
            // fills the remaining width.
            DockPanel pnlItem = new DockPanel() { LastChildFill = true };

            TextBox txtItem = ControlFactories.CreateSingleLineTextBox(text, null, 24, new Thickness(0, 3, 0, 3), HorizontalAlignment.Stretch, VerticalAlignment.Center, txt_TextChanged);

            ImageButton btnRemove = ControlFactories.CreateImageButton(ResourceHelper.GetImageSource("Remove"), "Remove", 24, 24, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null, btnRemove_Click);
            btnRemove.ImageMargin = 2;

            DockPanel.SetDock(txtItem, Dock.Left);
            DockPanel.SetDock(btnRemove, Dock.Right);

            pnlItem.Children.Add(btnRemove);
            pnlItem.Children.Add(txtItem);

            _pnlItems.Children.Add(pnlItem);

            // Focuses each new row, which puts the cursor in the box after Add is clicked.
            txtItem.Focus();
        }

        /// <summary>
        /// Stops at the first failure, focuses the offending control and shows an error built from
        /// itemName. For example, a blank row with the default names shows "Value is not
        /// specified.".
        /// </summary>
        public bool Validate(string itemNames = "values", string itemName = "value")
        {
            if (IsRequired)
            {
                if (_items.IsListNullOrEmpty())
                {
                    _btnAdd.Focus();
                    MessageBoxHelper.ErrorMessageBox("Please add at least one " + itemName + ".");
                    return false;
                }
            }

            // Rows containing only whitespace count as empty here.
            if (!AllowEmpty)
            {
                foreach (DockPanel pnlItem in _pnlItems.Children.OfType<DockPanel>())
                {
                    TextBox txtItem = pnlItem.Children.OfType<TextBox>().FirstOrDefault();

                    if (txtItem != null)
                    {
                        if (string.IsNullOrWhiteSpace(txtItem.Text))
                        {
                            txtItem.Focus();
                            MessageBoxHelper.ErrorMessageBox(itemName.UppercaseFirst() + " is not specified.");
                            return false;
                        }
                    }
                }
            }

            if (!AllowDuplicates)
            {
                // FindTextBox is handed over so that a duplicate name can be mapped back to its
                // text box.
                if (!DesktopValidationUtil.ValidateDuplicateNames(Items, FindTextBox, itemNames, itemName))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Exact text match; returns the first row with that text, or null.
        /// </summary>
        private TextBox FindTextBox(string text)
        {
            foreach (DockPanel pnlItem in _pnlItems.Children.OfType<DockPanel>())
            {
                TextBox txtItem = pnlItem.Children.OfType<TextBox>().FirstOrDefault();

                if (txtItem != null)
                {
                    if (txtItem.Text == text)
                        return txtItem;
                }
            }

            return null;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Detaching stops the removal from triggering Refresh, which would rebuild every row;
            // the single row is removed by hand below.
            _items.CollectionChanged -= items_CollectionChanged;

            ImageButton btnRemove = (ImageButton)sender;
            DockPanel pnlItem = (DockPanel)btnRemove.Parent;

            var pnlItems = _pnlItems.Children.OfType<DockPanel>().ToList();
            // Row order matches item order because rows are only created in collection order or
            // appended together with the item.
            int index = pnlItems.IndexOf(pnlItem);
            
            Items.RemoveAt(index);

            _pnlItems.Children.Remove(pnlItem);

            _items.CollectionChanged += items_CollectionChanged;

            SetAvailabilityOfControls();
            OnItemsChanged(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            _items.CollectionChanged -= items_CollectionChanged;

            // Item and row are appended together so that row index and item index stay aligned.
            Items.Add(string.Empty);
            AddItem(string.Empty);

            _items.CollectionChanged +=	items_CollectionChanged;

            SetAvailabilityOfControls();
            OnItemsChanged(EventArgs.Empty);
        }

        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            _items.CollectionChanged -= items_CollectionChanged;
            
            TextBox txtItem = (TextBox)sender;
            DockPanel pnlItem = (DockPanel)txtItem.Parent;

			var pnlItems = _pnlItems.Children.OfType<DockPanel>().ToList();
			int index = pnlItems.IndexOf(pnlItem);

			// Writes the box's text back at the row's index; ItemsChanged is not raised because
			// the item count is unchanged.
			Items[index] = txtItem.Text;

			_items.CollectionChanged += items_CollectionChanged;

            OnPropertyChanged(EventArgs.Empty);
        }

        public StringCollection Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (_items != null)
                    _items.CollectionChanged -= items_CollectionChanged;

                // The old collection is detached before the swap, and the new one is attached only
                // after Refresh has built its rows.
                _items = value;

                Refresh();

                if (_items != null)
                    _items.CollectionChanged += items_CollectionChanged;
            }
        }

        public int? MaxCount
        {
            get;
            set;
        }

        public string AddButtonText
        {
            get
            {
                return _btnAdd.Text;
            }
            set
            {
                _btnAdd.Text = value;
            }
        }

        private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void SetAvailabilityOfControls()
        {
            // Example: with MaxCount 3 and three items the button is disabled. With MaxCount
            // unset, the button's state is left alone.
            if (MaxCount.HasValue)
                _btnAdd.IsEnabled = _items.Count < MaxCount.Value;
        }

        public event EventHandler PropertyChanged;

        public event EventHandler ItemsChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnItemsChanged(EventArgs e)
        {
            ItemsChanged?.Invoke(this, e);
        }
    }
}
