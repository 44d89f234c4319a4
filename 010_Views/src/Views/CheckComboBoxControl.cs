/*
 * Shows one aggregate (sum, min, max or average) of a column profile as a toggle-button label,
 * with a drop-down popup that lists all four so another can be picked. SetColumn supplies the
 * number format and SetProfile the statistics. SetProfile then calls UpdateSummary, which rebuilds
 * both the list and the label, so the column must be set first or the control falls into its
 * disabled state. Checking the toggle opens the popup, and a pick in the list closes it and
 * refreshes the label. The popup's Closed handler may uncheck the toggle, and it sets
 * _ignoreChange while doing so, which makes the check handlers skip their work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class CheckComboBoxControl : ToggleButton
    {
        private readonly TextBlock _lblContent;
        private readonly ConflictHandler _checkboxList;
        private readonly Popup _popup;
        private Morph.FSContracts.ColumnProfile _columnProfile;
        /// <summary>
        /// Set only while PopupClosed changes IsChecked, so OnChecked and OnUnchecked return early
        /// instead of reacting to that change.
        /// </summary>
        private bool _ignoreChange;
        private Morph.FSContracts.MetaColumn _mc;

        public CheckComboBoxControl()
        {
            // In the designer the constructor stops here, leaving the label, list and popup unset.
            if (WpfUtil.IsDesignMode())
                return;

            Width = 120;
            
            Template = (ControlTemplate) FindResource("CheckCombBoxTemplate");
            FocusVisualStyle = (Style) FindResource("LookItFocusTemplate");
            _lblContent = ControlFactory.CreateTextBlock(string.Empty, new Thickness(4, 2, 4, 2), HorizontalAlignment.Left, VerticalAlignment.Center, false, true, false, null, null);
            Content = _lblContent;

            _checkboxList = new ConflictHandler
            {
                Orientation = Orientation.Vertical,
                Focusable = false
            };
            // Passes false, so the list keeps its items and only the label, tooltip, enabled state
            // and colour are refreshed.
            _checkboxList.SelectionChanged += (s, a) =>
            {
                _popup.IsOpen = false;
                UpdateSummary(false);
            };

            var border = ControlFactory.CreateBorder(_checkboxList, "BackgroundSolidBrush", "BorderSolidBrush", new Thickness(1), null, null, null);

            _popup = new Popup()
            {
                MinWidth = 120,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                Child = border
            };

            _popup.Closed += PopupClosed;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
                // While _ignoreChange is set this returns before base.OnChecked, so the Checked
                // event is not raised either.
                if (_ignoreChange) return;
                // An empty ItemsSource, which UpdateSummary sets when there is no profile data,
                // keeps the popup shut even if the button becomes checked.
                if (!String.IsNullOrEmpty(_checkboxList.ItemsSource) && !_popup.IsOpen)
                    _popup.IsOpen = true;
                base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
                if (_ignoreChange) return;
                if (!String.IsNullOrEmpty(_checkboxList.ItemsSource) && _popup.IsOpen)
                    _popup.IsOpen = false;
                base.OnUnchecked(e);
        }

      
        private void PopupClosed(object sender, EventArgs e)
        {
            _ignoreChange = true;
            
            // If the click that closed the popup landed on this button or an element inside it,
            // IsChecked is left alone and that click toggles the button itself. Anywhere else, the
            // button is unchecked to match the closed popup.
            if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
                IsChecked = false;

            _ignoreChange = false;
        }

        public void UpdateSummary(bool setItemSource)
        {
            // Data is shown only when there is a profile holding at least one number and a column
            // to take the format from. Otherwise the label reads the kind followed by ": -", the
            // list source is emptied and the button is disabled.
            if (_columnProfile != null && _columnProfile.NumCount > 0 && GetColumn() != null)
            {
                var format = GetColumn().Format;
                var texts = new [] 
                {
                    $"{EnumUtil.GetEnumDescription(Aggregation.Sum)}:\t{(_columnProfile.NumSum.HasValue ? ContractsUtil.FormatNumber(_columnProfile.NumSum.Value, format, null) : ResourceStrings.Get(-1197707972))}",
                    $"{EnumUtil.GetEnumDescription(Aggregation.Min)}:\t{ContractsUtil.FormatNumber(_columnProfile.MinNumber, format, null)}",
                    $"{EnumUtil.GetEnumDescription(Aggregation.Max)}:\t{ContractsUtil.FormatNumber(_columnProfile.MaxNumber, format, null)}",
                    $"{EnumUtil.GetEnumDescription(Aggregation.Avg)}:\t{(_columnProfile.NumAvg.HasValue ? ContractsUtil.FormatNumber(_columnProfile.NumAvg.Value, format, null) : ResourceStrings.Get(-1197707972))}"
                };
               
                // The selected list index serves both as the Aggregation value and as the index
                // into texts, so the order of texts must match the list. With no selection,
                // SelectedIndex is -1, Math.Max turns it into 0, and the label shows the first
                // (sum) line. Index 2 shows the max line.
                var text = texts[Math.Max(0, (int)GetSelectedKind())];
                _lblContent.Text = text;
                // Only SetProfile passes true. The list's own selection handler passes false, so
                // its items are not replaced while it is in use.
                if (setItemSource)
                    _checkboxList.SetItems(texts);
                IsEnabled = true;
                _lblContent.Foreground = (Brush) FindResource("HighlightSolidBrush");
            }
            else
            {
                _lblContent.Text = $"{EnumUtil.GetEnumDescription(GetSelectedKind())}: -";
                _checkboxList.ItemsSource = String.Empty;
                IsEnabled = false;
                _lblContent.Foreground = (Brush) FindResource("DisabledSolidBrush");
            }
            ToolTip = _lblContent.Text;
        }

        public Morph.FSContracts.MetaColumn GetColumn()
        {
            return _mc;
        }

        public void SetColumn(Morph.FSContracts.MetaColumn metaColumn)
        {
            _mc = metaColumn;
        }

        public Morph.FSContracts.ColumnProfile GetProfile()
        {
            return _columnProfile;
        }

        public void SetProfile(Morph.FSContracts.ColumnProfile columnProfile)
        {
            _columnProfile = columnProfile;
            UpdateSummary(true);

        }

        /// <summary>
        /// Casts SelectedIndex directly, so with nothing selected, -1 is returned as
        /// (Aggregation)-1.
        /// </summary>
        public Aggregation GetSelectedKind()
        {
            return (Aggregation)_checkboxList.SelectedIndex;
        }

        public void SetSelectedKind(Aggregation value)
        {
            _checkboxList.SelectedIndex = (int)value;
        }
    }
}
