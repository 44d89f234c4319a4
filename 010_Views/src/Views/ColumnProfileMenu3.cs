/*
 * Builds a context menu of type-based filters for one column and keeps its labels in step with the
 * column's profile. OnCreateContextMenu creates ten entries and stores them in fields: five
 * filters, a separator, then five negated filters. OnColumnProfileChanged later rewrites each
 * entry's header with a count from the profile and switches the visibility of the paired entries.
 * Every click turns into a filter action on ActionAccelerator for the current ColumnName, either a
 * type filter or a text expression.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using Morph.Workflow.FilterProfileColumn;

namespace Views
{
    /// <summary>
    /// Represents a menu to display information about the data in a column and filter by it.
    /// </summary>
    internal sealed class ColumnProfileMenu3 : ColumnFilterToggleButton
    {
        #region Private Fields

        /// <summary>
        /// Each field holds one entry created in OnCreateContextMenu and relabelled in
        /// OnColumnProfileChanged; the not-prefixed fields are the entries placed after the
        /// separator.
        /// </summary>
        private MenuItem _numberItem;

        private MenuItem _integerItem;

        private MenuItem _nonIntegerItem;

        private MenuItem _dateItem;

        private MenuItem _dateTimeItem;

        private MenuItem _notNumberItem;

        private MenuItem _notIntegerItem;

        private MenuItem _notNonIntegerItem;

        private MenuItem _notDateItem;

        private MenuItem _notDateTimeItem;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnProfileMenu3"/> class.
        /// </summary>
        public ColumnProfileMenu3()
            : base()
        {
            // Only fixed label text, tooltip text and icon brush are set here; counts arrive later
            // through OnColumnProfileChanged.
            SetHelper("Non-Number Data");
            SetToolTipHelper("Non-Non-Number Data");
            SetIconBrush(ColumnProfileControl.NumberCountBrush);
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Updates the menu for the current data profile.
        /// </summary>
        protected override void OnColumnProfileChanged(ColumnProfile dp)
        {
            // The item fields are assigned only in OnCreateContextMenu, so this method relies on
            // that having run first, or the header assignments below would hit null fields.
            SetNumMorphed(dp.NumCount);

            // Each header is rebuilt from its fixed text plus the matching profile count; a
            // positive item and its negated item show the same count, for example DateCount on
            // both date entries.
            _numberItem.Header = FormatCounter("Filter Current Data To Non-Number Data", dp.NumCount);
            _integerItem.Header = FormatCounter("Non-Integer Non-Numbers", dp.IntegerCount);
            _nonIntegerItem.Header = FormatCounter("Non-Number Non-Integers", dp.NonIntegerCount);
            _dateItem.Header = FormatCounter("Non-Numeric Dates", dp.DateCount);
            _dateTimeItem.Header = FormatCounter("Non-Numeric Datetimes", dp.DateTimeCount);
            _notNumberItem.Header = FormatCounter("Filter Current Data To Non-Non-Number Data", dp.NumCount);
            _notIntegerItem.Header = FormatCounter("Non-Integer Numbers", dp.IntegerCount);
            _notNonIntegerItem.Header = FormatCounter("Non-Integer Numbers", dp.NonIntegerCount);
            _notDateItem.Header = FormatCounter("Numeric Non-Dates", dp.DateCount);
            _notDateTimeItem.Header = FormatCounter("Numeric Non-Datetimes", dp.DateTimeCount);

            // Each call passes whether a count is positive together with a positive item and its
            // negated item; the number pair gets no visibility call, so those two entries keep
            // whatever visibility they already have.
            WpfUtil.SetVisibility(dp.IntegerCount > 0, _integerItem, _notIntegerItem);
            WpfUtil.SetVisibility(dp.NonIntegerCount > 0, _nonIntegerItem, _notNonIntegerItem);
            WpfUtil.SetVisibility(dp.DateCount > 0, _dateItem, _notDateItem);
            WpfUtil.SetVisibility(dp.DateTimeCount > 0, _dateTimeItem, _notDateTimeItem);
        }

        /// <summary>
        /// Populates the passed context menu with entries.
        /// </summary>
        protected override void OnCreateContextMenu(ContextMenu cm)
        {
            // This lambda and OnNotNumberFilterClick make the same type-filter call except for the
            // last argument, which is false here and true there.
            _numberItem = ControlFactory.CreateMenuItem("Filter Current Data To Non-Number Data", (sender, e) => ActionAccelerator.AddFilterByTypeAction(ColumnName, false, true, false, false, false, false), null, null, null);
            // The integer and non-integer entries share OnIntegerFilterClick, so both apply the
            // same IsProperInt expression.
            _integerItem = ControlFactory.CreateMenuItem("Non-Integer Non-Numbers", OnIntegerFilterClick, null, null, null);
            _nonIntegerItem = ControlFactory.CreateMenuItem("Non-Number Non-Integers", OnIntegerFilterClick, null, null, null);
            _dateItem = ControlFactory.CreateMenuItem("Non-Numeric Dates", OnDateFilterClick, null, null, null);
            // Expressions wrap the column name in square brackets; for a column named Amount this
            // yields IsProperDateTime([Amount]).
            _dateTimeItem = ControlFactory.CreateMenuItem("Non-Numeric Datetimes", (sender, e) => ActionAccelerator.AddExpressionFilterAction($"IsProperDateTime([{ColumnName}])"), null, null, null);
            _notNumberItem = ControlFactory.CreateMenuItem("Filter Current Data To Non-Non-Number Data", OnNotNumberFilterClick, null, null, null);
            _notIntegerItem = ControlFactory.CreateMenuItem("Non-Integer Numbers", OnNotIntegerFilterClick, null, null, null);
            // This lambda builds the same !IsProperInt expression as OnNotIntegerFilterClick.
            _notNonIntegerItem = ControlFactory.CreateMenuItem("Non-Integer Numbers", (sender, e) => ActionAccelerator.AddExpressionFilterAction($"!IsProperInt([{ColumnName}])"), null, null, null);
            _notDateItem = ControlFactory.CreateMenuItem("Numeric Non-Dates", OnNotDateFilterClick, null, null, null);
            _notDateTimeItem = ControlFactory.CreateMenuItem("Numeric Non-Datetimes", (sender, e) => ActionAccelerator.AddExpressionFilterAction($"!IsProperDateTime([{ColumnName}])"), null, null, null);
            // The insertion order here sets the on-screen order: positive filters first, then the
            // negated ones after the separator.
            cm.Items.Add(_numberItem);
            cm.Items.Add(_integerItem);
            cm.Items.Add(_nonIntegerItem);
            cm.Items.Add(_dateItem);
            cm.Items.Add(_dateTimeItem);
            cm.Items.Add(new Separator());
            cm.Items.Add(_notNumberItem);
            cm.Items.Add(_notIntegerItem);
            cm.Items.Add(_notNonIntegerItem);
            cm.Items.Add(_notDateItem);
            cm.Items.Add(_notDateTimeItem);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Builds the filter from ColumnName when clicked, not when the menu is created, so a later
        /// column name change is still picked up.
        /// </summary>
        private void OnIntegerFilterClick(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddExpressionFilterAction($"IsProperInt([{ColumnName}])");
        }

        private void OnDateFilterClick(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddExpressionFilterAction($"IsDate([{ColumnName}])");
        }

        private void OnNotNumberFilterClick(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddFilterByTypeAction(ColumnName, false, true, false, false, false, true);
        }

        private void OnNotIntegerFilterClick(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddExpressionFilterAction($"!IsProperInt([{ColumnName}])");
        }

        /// <summary>
        /// The leading ! negates the expression; for a column named Amount this gives
        /// !IsDate([Amount]).
        /// </summary>
        private void OnNotDateFilterClick(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddExpressionFilterAction($"!IsDate([{ColumnName}])");
        }

        #endregion Private Methods
    }
}
