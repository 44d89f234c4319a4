/*
 * Edits the metadata of one field at a time, taken from the list that navigator holds. Before
 * another field is shown, the form is written back into the current item. Selecting a field, or
 * pressing Previous or Next, first saves the form into currentItem and then loads the new item's
 * values into the controls. Search text is applied as a filter on Enter or on the commit button.
 * RefreshState swaps the empty message for the editor grid and enables navigation from the
 * selected index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataCatalog;
using Morph.CSContracts.Util;


namespace App.Views
{
    internal sealed partial class FieldMetadataEditor : UserControl
    {
        /// <summary>
        /// The item the form edits; it is null until navigator reports a selection, and while it is
        /// null the editor grid stays hidden.
        /// </summary>
        private  FieldMetadataItem currentItem;
        public FieldMetadataEditor()
        {
            InitializeComponent();
            roleComboBox.Initialize<FieldDataRole>();
            typeComboBox.Initialize<FieldDataType>();
        }

        private void OnSearchTextChanged(object e, TextChangedEventArgs s)
        {
            RefreshState();
        }

        public  FieldMetadataCollection GetItems()
        {
            return navigator.GetFields();
        }

        public  void SetItems(FieldMetadataCollection e)
        {
            navigator.SetFields(e);
        }

        public  void PopulateFromItem()
        {
            // With no current item the controls keep their old values, and RefreshState then hides
            // them behind the empty message.
            if (currentItem != null)
            {
                // ColumnName is only shown here; SaveItem never writes it back.
                columnNameText.Text = currentItem.ColumnName;
                SetOptional(currentItem.IsOptional);
                SetDescription(currentItem.Description);
                SetDataRole(currentItem.DataRole);
                SetDataType(currentItem.DataType);
            }
            RefreshState();
        }

        private bool SaveItem()
        {
            // Returns false only when no item is current, since CanSave accepts every item; the
            // Previous and Next handlers then skip the move.
            if (currentItem != null && CanSave())
            {
                currentItem.IsOptional = GetOptional();
                currentItem.Description = GetDescription();
                currentItem.DataRole = GetDataRole();
                currentItem.DataType = GetDataType();
                return true;
            }
            return false;
        }


        private bool CanSave()
        {
            return true;
        }

        private bool CanMovePrevious()
        {
            return !CollectionUtil.IsListNullOrEmpty(GetItems()) && navigator.GetSelectedIndex() > 0;
        }

        private bool CanMoveNext()
        {
            // For 5 items, index 0 blocks Previous and index 4 blocks Next (4 < 5 - 1 is false); a
            // null or empty list blocks both.
            return !CollectionUtil.IsListNullOrEmpty(GetItems()) && navigator.GetSelectedIndex() < GetItems().Count - 1;
        }

        private void MovePrevious()
        {
            if (!CanMovePrevious())
            {
                return;
            }
            navigator.SetSelectedIndex(navigator.GetSelectedIndex() - 1);
        }

        private void MoveNext()
        {
            if (!CanMoveNext())
            {
                return;
            }
            navigator.SetSelectedIndex(navigator.GetSelectedIndex() + 1);
        }

        private void RefreshState()
        {
            WpfUtil.SetVisibility(currentItem == null, emptyMessageText);
            WpfUtil.SetVisibility(currentItem != null, editorGrid);
            WpfUtil.EnableControls(CanMovePrevious(), previousButton);
            WpfUtil.EnableControls(CanMoveNext(), nextButton);
        }

        private void OnSearchKeyDown(object e, KeyEventArgs s)
        {
            if (s.Key == Key.Return)
            {
                navigator.ApplyFilter(searchBox.Text, GetExactMatch());
                // Marking the key handled stops the Return from reaching other handlers once the
                // filter has run.
                s.Handled = true;
            }
        }

        private void OnCommitClick(object e, RoutedEventArgs s)
        {
            navigator.ApplyFilter(searchBox.Text, GetExactMatch());
        }

        private void OnPreviousClick(object e, RoutedEventArgs s)
        {
            if (!SaveItem())
            {
                return;
            }
            MovePrevious();
        }

        private void OnNextClick(object e, RoutedEventArgs s)
        {
            if (!SaveItem())
            {
                return;
            }
            MoveNext();
        }

        private void OnFieldSelected(object e, ObjectEventArgs<FieldMetadataItem> s)
        {
            // The outgoing item is saved before currentItem is replaced, so edits made to it are
            // kept when the navigator selection moves.
            SaveItem();
            currentItem = s.Object;
            PopulateFromItem();
        }

        private bool GetExactMatch()
        {
            // IsChecked is a nullable bool, so Value throws if the box ever reports the
            // indeterminate null state; the same holds for GetOptional.
            return exactMatchBox.IsChecked.Value;
        }

        private void SetExactMatch(bool e)
        {
            exactMatchBox.IsChecked = e;
        }

        private bool GetOptional()
        {
            return optionalCheckBox.IsChecked.Value;
        }

        private void SetOptional(bool e)
        {
            optionalCheckBox.IsChecked = e;
        }

        private string GetDescription()
        {
            return (string)descriptionBox.Text;
        }

        private void SetDescription(string e)
        {
            descriptionBox.Text = e;
        }

        private FieldDataRole GetDataRole()
        {
            return roleComboBox.SelectedEnumValue<FieldDataRole>();
        }

        private void SetDataRole(FieldDataRole e)
        {
            roleComboBox.SelectedValue = e;
        }

        private FieldDataType GetDataType()
        {
            return typeComboBox.SelectedEnumValue<FieldDataType>();
        }

        private void SetDataType(FieldDataType e)
        {
            typeComboBox.SelectedValue = e;
        }
    }
}
