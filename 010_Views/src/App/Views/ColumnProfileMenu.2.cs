/*
 * Builds the right-click menu for the numeric category of a column profile, with filters that keep
 * or exclude rows of each numeric or date subtype. BuildMenu creates ten items in two groups of
 * five, split by a separator: the first group adds a filter for a subtype, and the second adds the
 * same filter negated. UpdateProfileHeaders writes the profile's counts into every caption and
 * hides subtype pairs whose count is zero. It reads the fields BuildMenu assigns, so it relies on
 * BuildMenu having run first. Each click handler passes the current ColumnName to
 * ColumnFilterService.AddFilter and returns.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.CustomControls;
using Morph.DataDrivers.Projects;
using Morph.FSContracts;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Adds only the numeric-specific items, header, captions and brush; ColumnName, NOT_FILTER and
    /// the caption helpers come from the base class.
    /// </summary>
    internal sealed class ColumnProfileMenu : ColumnProfileViewContextMenu
    {
        #region Fields

        /// <summary>
        /// Paired with menuItemNumNFilter; this is the only pair that UpdateProfileHeaders never
        /// hides.
        /// </summary>
        private MenuItem menuItemNum;

        private MenuItem menuItemInt;

        private MenuItem menuItemNonInt;

        private MenuItem menuItemDate;

        private MenuItem menuItemDateTime;

        /// <summary>
        /// The five NFilter fields match the five fields above one to one and hold the negated form
        /// of the same filter.
        /// </summary>
        private MenuItem menuItemNumNFilter;

        private MenuItem menuItemIntNFilter;

        private MenuItem menuItemNonIntNFilter;

        private MenuItem menuDateNFilter;

        private MenuItem menuItemDateTimeNFilter;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnProfileMenu"/> class.
        /// </summary>
        public ColumnProfileMenu()
        {
            // In design mode construction stops here, so the header, menus and brush below are
            // never set.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            this.SetHeader(LocalizableString.PACKAGE_FILTER_NUMERIC);
            // The menu is built here, so the ten item fields are assigned only outside design
            // mode.
            this.CreateMenus(EntityResx.MENU_FILTER_NUMERIC);
            this.SetBrush(ColumnProfilePanel.GetNumberBrush());
        }

        #endregion

        #region Methods

        #region Overrides

        /// <summary>
        ///     The UpdateProfileHeaders.
        /// </summary>
        protected override void UpdateProfileHeaders(ColumnProfile columnProfile)
        {
            // The menu caption and both numeric items use NumCount, the total. Each subtype item
            // uses its own count.
            this.SetCaption(columnProfile.NumCount);
            this.menuItemNum.Header = this.GetCaption(EntityResx.MENU_NUMERIC, columnProfile.NumCount);
            this.menuItemInt.Header = this.GetCaption(EntityResx.MENU_INTEGER, columnProfile.IntegerCount);
            this.menuItemNonInt.Header = this.GetCaption(EntityResx.MENU_NON_INTEGER, columnProfile.NonIntegerCount);
            this.menuItemDate.Header = this.GetCaption(EntityResx.MENU_DATE, columnProfile.DateCount);
            this.menuItemDateTime.Header = this.GetCaption(EntityResx.MENU_DATE_TIME, columnProfile.DateTimeCount);
            // The negated items get the same captions and counts as the plain ones, so each pair
            // reads alike and differs only in its place below the separator.
            this.menuItemNumNFilter.Header = this.GetCaption(EntityResx.MENU_NUMERIC, columnProfile.NumCount);
            this.menuItemIntNFilter.Header = this.GetCaption(EntityResx.MENU_INTEGER, columnProfile.IntegerCount);
            this.menuItemNonIntNFilter.Header = this.GetCaption(EntityResx.MENU_NON_INTEGER, columnProfile.NonIntegerCount);
            this.menuDateNFilter.Header = this.GetCaption(EntityResx.MENU_DATE, columnProfile.DateCount);
            this.menuItemDateTimeNFilter.Header = this.GetCaption(EntityResx.MENU_DATE_TIME, columnProfile.DateTimeCount);
            // Visibility is set per pair, so a zero count hides both the plain and the negated
            // item. For example, IntegerCount 12 and NonIntegerCount 0 show the integer pair and
            // hide the non-integer pair. The numeric pair has no such call and keeps its current
            // visibility.
            WpfUtil.SetVisibility(columnProfile.IntegerCount > 0, this.menuItemInt, this.menuItemIntNFilter);
            WpfUtil.SetVisibility(columnProfile.NonIntegerCount > 0, this.menuItemNonInt, this.menuItemNonIntNFilter);
            WpfUtil.SetVisibility(columnProfile.DateCount > 0, this.menuItemDate, this.menuDateNFilter);
            WpfUtil.SetVisibility(columnProfile.DateTimeCount > 0, this.menuItemDateTime, this.menuItemDateTimeNFilter);
        }

        /// <summary>
        /// The BuildMenu.
        /// </summary>
        /// <param name="contextMenu">
        /// The contextMenu.
        /// </param>
        protected override void BuildMenu(ContextMenu contextMenu)
        {
            // Each item starts with its bare resource label as header; UpdateProfileHeaders later
            // replaces it with a caption that includes a count.
            this.menuItemNum = ControlFactory.CreateMenuItem(EntityResx.MENU_NUMERIC, this.menuNumeric_Click, null, null);
            this.menuItemInt = ControlFactory.CreateMenuItem(EntityResx.MENU_INTEGER, this.menuInteger_Click, null, null);
            this.menuItemNonInt = ControlFactory.CreateMenuItem(EntityResx.MENU_NON_INTEGER, this.menuItemNonInteger_Click, null, null);
            this.menuItemDate = ControlFactory.CreateMenuItem(EntityResx.MENU_DATE, this.menuDate_Click, null, null);
            this.menuItemDateTime = ControlFactory.CreateMenuItem(EntityResx.MENU_DATE_TIME, this.menuDateTime_Click, null, null);
            this.menuItemNumNFilter = ControlFactory.CreateMenuItem(EntityResx.MENU_NUMERIC, this.menuNumericNFilter_Click, null, null);
            this.menuItemIntNFilter = ControlFactory.CreateMenuItem(EntityResx.MENU_INTEGER, this.menuIntegerNFilter_Click, null, null);
            this.menuItemNonIntNFilter = ControlFactory.CreateMenuItem(EntityResx.MENU_NON_INTEGER, this.menuNonIntegerNFilter_Click, null, null);
            this.menuDateNFilter = ControlFactory.CreateMenuItem(EntityResx.MENU_DATE, this.menuDateNFilter_Click, null, null);
            this.menuItemDateTimeNFilter = ControlFactory.CreateMenuItem(EntityResx.MENU_DATE_TIME, this.menuDateTimeNFilter_Click, null, null);

            // The order of these adds sets the layout: five plain items, a separator, then the
            // five negated items in the same order.
            contextMenu.Items.Add(this.menuItemNum);
            contextMenu.Items.Add(this.menuItemInt);
            contextMenu.Items.Add(this.menuItemNonInt);
            contextMenu.Items.Add(this.menuItemDate);
            contextMenu.Items.Add(this.menuItemDateTime);

            // The separator is the only visual split between the plain and the negated groups.
            contextMenu.Items.Add(new Separator());

            contextMenu.Items.Add(this.menuItemNumNFilter);
            contextMenu.Items.Add(this.menuItemIntNFilter);
            contextMenu.Items.Add(this.menuItemNonIntNFilter);
            contextMenu.Items.Add(this.menuDateNFilter);
            contextMenu.Items.Add(this.menuItemDateTimeNFilter);
        }

        /// <summary>
        ///     The menuNumeric_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuNumeric_Click(object sender, RoutedEventArgs e)
        {
            // The numeric filter uses the flag-based overload, not an expression string. It
            // differs from menuNumericNFilter_Click only in the last argument, false here and true
            // there.
            ColumnFilterService.AddFilter(this.ColumnName, false, true, false, false, false, false);
        }

        /// <summary>
        ///     The menuInteger_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuInteger_Click(object sender, RoutedEventArgs e)
        {
            // The expression has the form "<column> IS <constant>". For example, ColumnName Price
            // gives "Price IS " followed by SqlConstant.NULL_CHECK_INTEGER, with the column name
            // inserted as it stands.
            ColumnFilterService.AddFilter(string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_INTEGER));
        }

        /// <summary>
        ///     The menuItemNonInteger_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuItemNonInteger_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the integer filter, with the non-integer constant.
            ColumnFilterService.AddFilter(string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_NONINTEGER));
        }

        /// <summary>
        ///     The menuDate_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuDate_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern, with the date constant.
            ColumnFilterService.AddFilter(string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_DATE));
        }

        /// <summary>
        ///     The menuDateTime_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuDateTime_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern, with the date-time constant, which is separate from the date one.
            ColumnFilterService.AddFilter(string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_DATETIME));
        }

        /// <summary>
        ///     The menuNumericNFilter_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuNumericNFilter_Click(object sender, RoutedEventArgs e)
        {
            // Same call as menuNumeric_Click, except that the final argument is true, which gives
            // the negated numeric filter.
            ColumnFilterService.AddFilter(this.ColumnName, false, true, false, false, false, true);
        }

        /// <summary>
        ///     The menuIntegerNFilter_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuIntegerNFilter_Click(object sender, RoutedEventArgs e)
        {
            // NOT_FILTER is put in front of the exact expression menuInteger_Click builds, so the
            // negation covers the whole "<column> IS ..." text.
            ColumnFilterService.AddFilter(NOT_FILTER + string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_INTEGER));
        }

        /// <summary>
        ///     The menuNonIntegerNFilter_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuNonIntegerNFilter_Click(object sender, RoutedEventArgs e)
        {
            // Negated counterpart of menuItemNonInteger_Click, built by prefixing NOT_FILTER in
            // the same way.
            ColumnFilterService.AddFilter(NOT_FILTER + string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_NONINTEGER));
        }

        /// <summary>
        ///     The menuDateNFilter_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuDateNFilter_Click(object sender, RoutedEventArgs e)
        {
            // Negated counterpart of menuDate_Click.
            ColumnFilterService.AddFilter(NOT_FILTER + string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_DATE));
        }

        /// <summary>
        ///     The menuDateTimeNFilter_Click.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void menuDateTimeNFilter_Click(object sender, RoutedEventArgs e)
        {
            // Negated counterpart of menuDateTime_Click; it completes the five negated handlers,
            // one for each plain handler.
            ColumnFilterService.AddFilter(NOT_FILTER + string.Format("{0} IS {1}", this.ColumnName, SqlConstant.NULL_CHECK_DATETIME));
        }

        #endregion

        #endregion
    }
}
