/*
 * Shows a scrollable, bordered list of check boxes, one per grid row, each with an optional image
 * to its left, and reports changes through one changed callback. AddItem appends a row and records
 * the box in checkBoxes, so list order matches row order; selection can then be read or written by
 * tag or by position. A single toggle raises the callback from the box's own handler. CheckAll and
 * UncheckAll set suppressChanged so those handlers stay quiet, then raise the callback at most
 * once. Validate uses IsRequired to demand at least one checked box.
 */
namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts.Util;
    using CollapsiblePanel = global::Views.ScrollHost;

    internal class CheckListPanel : UserControl
    {
        private bool isRequired;
        private int? rowHeight;
        private CollapsiblePanel scrollHost;
        private Border border;
        private Grid grid;
        /// <summary>
        /// True only while CheckAll or UncheckAll runs, so that the Checked and Unchecked handlers
        /// do not raise one change per box.
        /// </summary>
        private bool suppressChanged;
        /// <summary>
        /// Multicast handler list, changed only through the compare-exchange loops in
        /// AddChangedHandler and RemoveChangedHandler.
        /// </summary>
        private EventHandler changed;
        /// <summary>
        /// Boxes in the order they were added, so index i is also the box in grid row i;
        /// GetCheckedIndexes and SetCheckedIndexes rely on this.
        /// </summary>
        private List<DragCheckBox> checkBoxes = new List<DragCheckBox>();
        /// <summary>
        /// Read on each AddItem call, so a new value from SetHighlighted applies only to boxes
        /// added afterwards.
        /// </summary>
        private Thickness checkBoxMargin = new Thickness(5, 0, 0, 0);

        public CheckListPanel()
        {
            this.grid = new Grid();
            // Column 0 is sized to fit the optional image and column 1 takes the remaining width
            // for the check box.
            WpfUtil.AddGridColumns(this.grid, new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });

            this.scrollHost = ControlFactory.CreateContentScroller(this.grid, false, new Thickness(1), ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);

            this.border = ControlFactory.CreateBorder(this.scrollHost, StringResources.bcp(1620361212), StringResources.bcp(1620361172), null, null, new CornerRadius(2), null);

            this.Content = this.border;
        }

        public bool IsRequired
        {
            get
            {
                return this.isRequired;
            }
            set
            {
                this.isRequired = value;
            }
        }

        /// <summary>
        /// Read by AddItem for each new row: null gives an auto-sized row, and a value such as 24
        /// gives a fixed 24-unit row. Changing it leaves rows already added unchanged.
        /// </summary>
        public int? RowHeight
        {
            get
            {
                return this.rowHeight;
            }
            set
            {
                this.rowHeight = value;
            }
        }

        public void AddItem(string text, bool isChecked, string detail, ImageSource image)
        {
            RowDefinitionCollection rows = this.grid.RowDefinitions;
            RowDefinition row = new RowDefinition();
            row.Height = (this.RowHeight == null ? GridLength.Auto : new GridLength((double)this.RowHeight));
            rows.Add(row);

            // The label is the text alone when detail is null or whitespace; otherwise a resource
            // separator and the detail are appended to it.
            DragCheckBox checkBox = ControlFactory.CreateCheckBox<DragCheckBox>(
                ControlFactory.CreateTextBlock(text + (string.IsNullOrWhiteSpace(detail) ? string.Empty : StringResources.bcp(1620355980) + detail), new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null), 
                isChecked, 
                this.checkBoxMargin, 
                text, 
                HorizontalAlignment.Left, 
                VerticalAlignment.Center, 
                this.OnCheckBoxChecked, 
                this.OnCheckBoxUnchecked);
            this.checkBoxes.Add(checkBox);
            // Count - 1 is the row just added above, so the box always lands in the last row, in
            // column 1.
            WpfUtil.AddToGrid(checkBox, this.grid, 1, this.grid.RowDefinitions.Count - 1, 1, 1);

            if (image != null)
            {
                WpfUtil.AddToGrid(ControlFactory.CreateImage(image, image.Width, image.Height, new Thickness(0, 0, 3, 0), HorizontalAlignment.Left, VerticalAlignment.Center, null), this.grid, 0, this.grid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        /// <summary>
        /// Adds plain items with no detail or image, each starting unchecked.
        /// </summary>
        public void AddItems(IEnumerable<string> items)
        {
            foreach (string item in items)
            {
                this.AddItem(item, false, null, null);
            }
        }

        private void OnCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (!this.suppressChanged)
            {
                this.OnChanged(EventArgs.Empty);
            }
        }

        private void OnCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            if (!this.suppressChanged)
            {
                this.OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes all rows and controls and starts a new box list, without raising the changed
        /// callback.
        /// </summary>
        public void Clear()
        {
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
            this.checkBoxes = new List<DragCheckBox>();
        }

        /// <summary>
        /// Checks every box but raises the callback once, and only if at least one box was
        /// unchecked before. For example, with boxes [true, false, true], one event fires; with all
        /// true, none fires.
        /// </summary>
        public void CheckAll()
        {
            this.suppressChanged = true;
            bool anyUnchecked = this.checkBoxes.Any(e => !e.IsChecked.Value);
            this.checkBoxes.ForEach(e => e.IsChecked = true);
            if (anyUnchecked)
            {
                this.OnChanged(EventArgs.Empty);
            }

            // Re-enabled only after the bulk change, so later single toggles report again.
            this.suppressChanged = false;
        }

        /// <summary>
        /// Mirror of CheckAll: clears every box and raises the callback once, and only if any box
        /// was checked.
        /// </summary>
        public void UncheckAll()
        {
            this.suppressChanged = true;
            bool anyChecked = this.checkBoxes.Any(e => e.IsChecked.Value);
            this.checkBoxes.ForEach(e => e.IsChecked = false);
            if (anyChecked)
            {
                this.OnChanged(EventArgs.Empty);
            }

            this.suppressChanged = false;
        }

        public List<string> GetCheckedTags()
        {
            List<string> tags = new List<string>();
            foreach (DragCheckBox checkBox in this.checkBoxes)
            {
                // Compares with true, so a box whose IsChecked is null counts as unchecked.
                if (checkBox.IsChecked == true)
                {
                    tags.Add((string)checkBox.Tag);
                }
            }

            return tags;
        }

        /// <summary>
        /// Checks boxes whose tag text is in tags and unchecks all others. It does not set
        /// suppressChanged, so each box whose state flips raises its own change.
        /// </summary>
        public void SetCheckedTags(List<string> tags)
        {
            foreach (DragCheckBox checkBox in this.checkBoxes)
            {
                string tag = checkBox.Tag.ToString();
                checkBox.IsChecked = tags.Contains(tag);
            }
        }

        public List<int> GetCheckedIndexes()
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < this.checkBoxes.Count; i++)
            {
                if (this.checkBoxes[i].IsChecked == true)
                {
                    indexes.Add(i);
                }
            }

            return indexes;
        }

        /// <summary>
        /// Only checks the listed positions and leaves every other box as it was. Indexes outside
        /// 0..Count-1 are ignored.
        /// </summary>
        public void SetCheckedIndexes(List<int> indexes)
        {
            for (int i = 0; i < this.checkBoxes.Count; i++)
            {
                if (indexes.Contains(i))
                {
                    this.checkBoxes[i].IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Fails only when IsRequired is set and no box is checked. It then moves focus to the
        /// first box and shows an error that places fieldName between two resource strings. In
        /// every other case it returns true.
        /// </summary>
        public bool Validate(string fieldName)
        {
            if (this.IsRequired && CollectionUtil.IsListNullOrEmpty(this.GetCheckedTags()))
            {
                this.FocusFirstItem();
                MessageDialogs.ShowError(StringResources.bcp(1620411190) + fieldName + StringResources.bcp(1620413658), this);
                return false;
            }

            return true;
        }

        public void FocusFirstItem()
        {
            if (this.HasItems())
            {
                this.checkBoxes.First().Focus();
            }
            else
            {
                // With no items there is no box to focus, so focus goes to the panel itself.
                this.Focus();
            }
        }

        public bool HasItems()
        {
            return !CollectionUtil.IsListNullOrEmpty(this.checkBoxes);
        }

        /// <summary>
        /// The thickness and margin change at once, but the box margin only affects items added
        /// later.
        /// </summary>
        public void SetHighlighted(bool highlighted)
        {
            this.border.BorderThickness = highlighted ? new Thickness(1) : new Thickness(0);
            this.scrollHost.Margin = highlighted ? new Thickness(2) : new Thickness(0);
            this.checkBoxMargin = highlighted ? new Thickness(5, 0, 0, 0) : new Thickness(0);
        }

        /// <summary>
        /// Re-reads and retries if another thread replaced the handler list between the read and
        /// the exchange, so no concurrent add or remove is lost.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler current, previous;
            current = this.changed;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.changed, (EventHandler)Delegate.Combine(previous, handler), previous);
            }
            while (current != previous);
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler current, previous;
            current = this.changed;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref this.changed, (EventHandler)Delegate.Remove(previous, handler), previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Invokes the handlers captured at that moment; with none registered it does nothing.
        /// </summary>
        protected virtual void OnChanged(EventArgs e)
        {
            this.changed?.Invoke(this, e);
        }
    }
}
