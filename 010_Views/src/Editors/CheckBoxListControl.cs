/*
 * A user control that lays out a vertical list of check boxes in a two-column grid, one row per
 * item, with an optional image in the left column and the check box in the right. Items are
 * appended with AddItem or AddItems, and checked state is read or written either by name, which is
 * kept in each box's Tag, or by position in checkBoxes. Toggles are reported through the private
 * changed delegate, which callers join via AddChangedHandler. Single clicks raise it once each,
 * while CheckAll and UncheckAll use suppressChanged so a batch raises it at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Editors
{
    internal class CheckBoxListControl : UserControl
    {
        /// <summary>
        /// When true, Validate fails unless at least one box is checked.
        /// </summary>
        private bool isRequired;
        /// <summary>
        /// Row height in device-independent units for rows added afterwards; null lets a row size
        /// to its content.
        /// </summary>
        private int? rowHeight;
        private Grid grid;
        /// <summary>
        /// True only while CheckAll or UncheckAll runs, so the per-box Checked and Unchecked
        /// handlers stay silent during the batch.
        /// </summary>
        private bool suppressChanged;
        private EventHandler changed;
        /// <summary>
        /// Kept in the same order as the grid rows, so index i here is the position used by
        /// GetCheckedIndexes and SetCheckedIndexes.
        /// </summary>
        private List<CheckBox> checkBoxes = new List<CheckBox>();

        public CheckBoxListControl()
        {
            grid = new Grid();
            // Column 0 sizes to the widest image, and column 1 takes the remaining width for the
            // check boxes.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
            Content = grid;
        }

        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; }
        }

        public int? RowHeight
        {
            get { return rowHeight; }
            set { rowHeight = value; }
        }

        public void AddItem(string name, bool isChecked, string description, ImageSource image)
        {
            RowDefinition row = new RowDefinition();
            // RowHeight is read when the row is added, so changing it later leaves existing rows
            // at their old height.
            row.Height = RowHeight.HasValue ? new GridLength(RowHeight.Value) : GridLength.Auto;
            grid.RowDefinitions.Add(row);

            // The label is the name alone, or the name plus a separator resource string and the
            // description when the description is not blank; the ellipsis keeps long labels inside
            // the column.
            TextBlock text = new TextBlock
            {
                Text = string.Concat(name, string.IsNullOrWhiteSpace(description) ? string.Empty : string.Concat(ResourceStrings.ade(-272423727), description)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3d),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // Tag holds only the name without the description, so lookups by name ignore the label
            // text. FindResource throws if the template key is not found.
            CheckBox checkBox = new CheckBox
            {
                Content = text,
                IsChecked = isChecked,
                Padding = new Thickness(5d, 0d, 0d, 0d),
                HorizontalAlignment = HorizontalAlignment.Left,
                Tag = name,
                Template = (ControlTemplate)FindResource(ResourceStrings.ade(-272423221))
            };
            checkBox.Checked += CheckBox_Checked;
            checkBox.Unchecked += CheckBox_Unchecked;
            checkBoxes.Add(checkBox);

            // The row just added is the last one, so its index is Count - 1.
            WpfUtil.AddToGrid(checkBox, grid, 1, grid.RowDefinitions.Count - 1, 1, 1);
            if (image != null)
            {
                // The image is sized from its source's own Width and Height and placed in column 0
                // of the same row.
                WpfUtil.AddToGrid(new Image { Source = image, Margin = new Thickness(0d, 0d, 3d, 0d), Width = image.Width, Height = image.Height }, grid, 0, grid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        public void AddItems(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                AddItem(name, false, null, null);
            }
        }

        /// <summary>
        /// A single toggle raises changed unless a batch is in progress.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!suppressChanged)
            {
                OnChanged(EventArgs.Empty);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!suppressChanged)
            {
                OnChanged(EventArgs.Empty);
            }
        }

        public void ClearItems()
        {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            checkBoxes = new List<CheckBox>();
        }

        public void CheckAll()
        {
            suppressChanged = true;
            // This is computed before any box is set, so the event fires only if some box actually
            // changes. Indeterminate (null) boxes count as unchecked here. Example: with three
            // boxes already checked, no event is raised.
            bool anyChanged = checkBoxes.Any(c => c.IsChecked != true);
            checkBoxes.ForEach(c => c.IsChecked = true);
            if (anyChanged)
            {
                OnChanged(EventArgs.Empty);
            }
            suppressChanged = false;
        }

        public void UncheckAll()
        {
            suppressChanged = true;
            // Only boxes that are exactly true count as changing. A list of indeterminate boxes is
            // set to false but raises no event.
            bool anyChanged = checkBoxes.Any(c => c.IsChecked == true);
            checkBoxes.ForEach(c => c.IsChecked = false);
            if (anyChanged)
            {
                OnChanged(EventArgs.Empty);
            }
            suppressChanged = false;
        }

        public List<string> GetCheckedItems()
        {
            List<string> result = new List<string>();
            foreach (CheckBox checkBox in checkBoxes)
            {
                // Only true counts, so indeterminate boxes are left out.
                if (checkBox.IsChecked == true)
                {
                    result.Add((string)checkBox.Tag);
                }
            }
            return result;
        }

        /// <summary>
        /// Every box is set, so boxes whose names are missing from the list become unchecked.
        /// suppressChanged is not set here, so each box that changes raises changed separately.
        /// </summary>
        public void SetCheckedParameters(List<string> names)
        {
            foreach (CheckBox checkBox in checkBoxes)
            {
                string name = checkBox.Tag.ToString();
                checkBox.IsChecked = names.Contains(name);
            }
        }

        public List<int> GetCheckedIndexes()
        {
            List<int> result = new List<int>();
            for (int i = 0; i <= checkBoxes.Count - 1; i++)
            {
                if (checkBoxes[i].IsChecked == true)
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// This only checks boxes. Boxes whose index is not listed keep their current state, unlike
        /// SetCheckedParameters, and indexes out of range are ignored.
        /// </summary>
        public void SetCheckedIndexes(List<int> indexes)
        {
            for (int i = 0; i <= checkBoxes.Count - 1; i++)
            {
                if (indexes.Contains(i))
                {
                    checkBoxes[i].IsChecked = true;
                }
            }
        }

        public bool Validate(string fieldName, string title)
        {
            // A required list with no checked item moves focus to the first box and shows an error
            // naming fieldName.
            if (IsRequired && CollectionUtil.IsListNullOrEmpty((IList)GetCheckedItems()))
            {
                FocusFirstItem();
                MessageBoxUtil.ErrorMessageBox(string.Format(ResourceStrings.ade(-272427715), fieldName), title);
                return false;
            }
            return true;
        }

        public void FocusFirstItem()
        {
            // With no items, focus goes to the control itself.
            if (HasItems())
            {
                checkBoxes.First().Focus();
                return;
            }
            Focus();
        }

        public bool HasItems()
        {
            return !CollectionUtil.IsListNullOrEmpty((IList)checkBoxes);
        }

        public void AddChangedHandler(EventHandler handler)
        {
            changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            changed -= handler;
        }

        protected virtual void OnChanged(EventArgs e)
        {
            // Handlers receive this control as sender.
            changed?.Invoke(this, e);
        }
    }
}
