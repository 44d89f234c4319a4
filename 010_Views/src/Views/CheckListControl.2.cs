/*
 * Builds a scrollable list of check boxes laid out in a two-column grid, with an optional image in
 * the narrow first column and the check box in the star-sized second column, all wrapped in a
 * rounded border. Rows are appended by AddRow or AddRows, and each new check box is also kept in
 * checkBoxes, so that list's order matches the grid's row order. The state helpers read and write
 * checked state through that list, either by each box's Tag or by its position. Check-box
 * callbacks are forwarded as string events carrying the box's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Data = System.String;
using L = System.Collections.Generic.List<System.String>;
using LData = System.Collections.Generic.List<Views.AnalysisCheckBox>;

namespace Views
{
    internal class CheckListControl : System.Windows.Controls.UserControl
    {
        private bool isRequired;
        private int? rowHeight;  //row height

        private readonly ScrollHost scroll;
        private readonly Border border;
        private readonly Grid grid;

        private StringEventHandler itemSelected;
        private StringEventHandler itemActivated;

        /// <summary>
        /// Holds the boxes in the order they were added, so an index here equals the grid row
        /// index; every check-state helper below works only from this list.
        /// </summary>
        private LData checkBoxes = new LData();

        /// <summary>
        /// Read by AddRow when each box is built, so a change made by SetHighlight affects only
        /// rows added afterwards.
        /// </summary>
        private Thickness checkBoxMargin = new Thickness(5, 0, 0, 0);

        public CheckListControl()
        {
            this.grid = new Grid();

            grid.AddGridColumns(new System.Windows.GridLength[]
                {GridLength.Auto, new GridLength(1, GridUnitType.Star)});

            //outer ScrollViewer
            this.scroll = ControlFactory.huz(grid, false,
                new Thickness(1), ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);

            //border around the ScrollViewer
            this.border = ControlFactory.hvb(this.scroll, ResourceStrings.hzz(-1197611309), ResourceStrings.hzz(-1197611496),
                default(Thickness?),
                default(Thickness?),
                new CornerRadius(2),
                default(Thickness?)
            );

            this.Content = border;
        }

        public bool IsRequired
        {
            //for use when this is a required field
            get => isRequired;
            set => isRequired = value;
        }

        /// <summary>
        /// Read when a row is added: null gives an Auto row, otherwise a fixed pixel height, so
        /// changing it leaves existing rows as they are.
        /// </summary>
        public int? RowHeight
        {
            get => rowHeight;
            set => rowHeight = value;
        }

        public void AddRow(string text, bool isChecked, string description,
            ImageSource image)
        {
            // The row definition is added before the controls so that RowDefinitions.Count - 1 is
            // the new row's index; on the third call, for example, Count becomes 3 and both
            // controls go into row 2.
            this.grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = this.RowHeight == null ? GridLength.Auto
                    : new GridLength((int) this.RowHeight)
            });

            var c = ControlFactory.hvi(
                ControlFactory.huw(
                    text + (string.IsNullOrWhiteSpace(description) ? string.Empty : ResourceStrings.hzz(-1197605463) + description),
                    new Thickness(3),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    false, true, false, null, default(double?)),
                isChecked,
                checkBoxMargin,
                text,
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                OnCheckBoxSelected,
                OnCheckBoxActivated);

            this.checkBoxes.Add(c);

            c.AddToGrid(this.grid, 1, this.grid.RowDefinitions.Count - 1, 1, 1);
            // Without an image the first column stays empty for this row, and because that column
            // is Auto sized it collapses when no row has an image.
            if (image != null)
            {
                ControlFactory.hva(image, image.Width, image.Height, new Thickness(0, 0, 3, 0),
                        HorizontalAlignment.Left, VerticalAlignment.Center, null)
                    .AddToGrid(this.grid,
                        0, this.grid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        public void AddRows(System.Collections.Generic.IEnumerable<Data> items)
        {
            // Each string becomes an unchecked row with no description and no image.
            foreach (var s in items)
                this.AddRow(s, false, default, default);
        }

        private void OnCheckBoxSelected(Object sender, RoutedEventArgs e)
        {
            // The Tag is read with an "as" cast, so a non-string Tag reaches the handlers as null.
            this.OnItemSelected(((AnalysisCheckBox) sender).Tag as
                Data);
        }

        private void OnCheckBoxActivated(Object sender, RoutedEventArgs e)
        {
            this.OnItemActivated(((AnalysisCheckBox) sender).Tag as
                Data);
        }

        public void Clear()
        {
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
            // The list is replaced rather than cleared, so HasItems returns false afterwards and
            // the next AddRow starts again at row 0.
            this.checkBoxes = new LData();
        }

        public void CheckAll()
        {
            // Only boxes that are explicitly false are changed, so a box whose IsChecked is null
            // stays as it is.
            foreach (var s in checkBoxes)
                if (s.IsChecked == false)
                    s.IsChecked = true;
        }

        public void UncheckAll()
        {
            foreach (var c in checkBoxes)
                if ((c.IsChecked ?? false))
                    c.IsChecked = false;
        }

        public L GetCheckedTags()
        {
            var list = new L();
            foreach (var i in checkBoxes)
                if ((i.IsChecked ?? false))
                    list.Add((Data) i.Tag);
            return list;
        }

        public void SetCheckedTags(L tags)
        {
            // Every box is set to either true or false, so boxes whose Tag string is not in tags
            // end up unchecked. A null tags list throws on Contains.
            foreach (var i in checkBoxes)
            {
                Data s = i.Tag.ToString();
                i.IsChecked = tags.Contains(s);
            }
        }

        /// <summary>
        /// Alternative to 'GetCheckedTags'
        /// </summary>
        public List<int> GetCheckedIndices()
        {
            var L = new List<int>();
            for (var i = 0; i <= checkBoxes.Count - 1; i++)
                if ((checkBoxes[i].IsChecked ?? false))
                    L.Add(i);
            return L;
        }

        public void SetCheckedIndices(List<int> c)
        {
            // This only sets boxes to checked and never unchecks the others. For example, with c =
            // {0, 2} and four rows, rows 0 and 2 are checked and rows 1 and 3 keep their current
            // state.
            for (var i = 0; i <= checkBoxes.Count - 1; i++)
            {
                if (c.Contains(i))
                    checkBoxes[i].IsChecked = true;
            }
        }

        public bool Validate(string errorMsgDescription)
        {
            // Validation fails only when the field is required and no box is checked; in that case
            // focus moves to the first box or to the control before the message is shown.
            if (IsRequired && CollectionUtil.IsListNullOrEmpty(GetCheckedTags()))
            {
                FocusFirst();
                MessageDisplay.jdc(ResourceStrings.hzz(-1197716081) + errorMsgDescription + ResourceStrings.hzz(-1197716381), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Focuses on either the first checkbox or the control itself.
        /// </summary>
        public void FocusFirst()
        {
            if (HasItems())
                checkBoxes.First().Focus();
            else
                this.Focus();
        }

        public bool HasItems()
            => !CollectionUtil.IsListNullOrEmpty(checkBoxes);

        public void SetHighlight(bool b)
        {
            this.border.BorderThickness = b ? new Thickness(1) : new Thickness(0);
            this.scroll.Margin = b ? new Thickness(2) : new Thickness(0);
            this.checkBoxMargin = b ? new Thickness(5, 0, 0, 0) : new Thickness(0);
        }

        public event StringEventHandler ItemSelected
        {
            // Delegate.Combine appends the handler, so subscribers are called in the order they
            // were added.
            add => itemSelected = (StringEventHandler)Delegate.Combine(itemSelected, value);
            remove => itemSelected = (StringEventHandler)Delegate.Remove(itemSelected, value);
        }

        public event StringEventHandler ItemActivated
        {
            add => itemActivated = (StringEventHandler)Delegate.Combine(itemActivated, value);
            remove => itemActivated = (StringEventHandler)Delegate.Remove(itemActivated, value);
        }

        protected virtual void OnItemSelected(StringEventArgs b)
        {
            // The null-conditional call means that raising the event with no subscribers does
            // nothing.
            itemSelected?.Invoke(this, b);
        }

        protected virtual void OnItemSelected(Data b)
        {
            this.OnItemSelected(new StringEventArgs(b));
        }

        protected virtual void OnItemActivated(StringEventArgs b)
        {
            itemActivated?.Invoke(this, b);
        }

        protected virtual void OnItemActivated(Data b)
        {
            this.OnItemActivated(new StringEventArgs(b));
        }
    }
}
