/*
 * Lets the user type a 1-based row number and jump to that row in a workspace table. SetTable
 * attaches the panel to the table's SelectionChanged event, so both selection changes and text
 * edits rebuild the error and range messages. RowNumberErrors_Update then derives the messages'
 * visibility and the input and Go enabled states from those messages. Commit, reached from the OK
 * handler or from Return, activates the chosen row in the first column and moves focus back to the
 * table.
 */
using System.Windows;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for RowJumpPanel.xaml
    /// </summary>
    internal sealed partial class RowJumpPanel : System.Windows.Controls.UserControl, IRowJumpView
    {
        /// <summary>
        /// Null until SetTable supplies a table; most readers check for null first, and GoButton is
        /// enabled only while it is set.
        /// </summary>
        private Morph.Controls.WorkspaceTableControl _tableControl = null;

        public RowJumpPanel()
        {
            InitializeComponent();
        }


        #region -- Initialization --

        public void SetTable(Morph.Controls.WorkspaceTableControl e)
        {
            int valueIndex = 1;

            // The panel detaches from the previous table first so a replaced table no longer
            // triggers UpdateMessages here; passing the same table again still leaves a single
            // subscription.
            if (_tableControl != null)
            {
                _tableControl.SelectionChanged -= TableControl_SelectionChanged;
            }

            _tableControl = e;

            if (_tableControl != null)
            {
                _tableControl.SelectionChanged += TableControl_SelectionChanged;
            }

            // Messages are rebuilt against the new table using the input's current value, before
            // the input is reset to row 1.
            UpdateMessages();
            RowInput.Value = valueIndex;
        }

        public void UpdateMessages()
        {
            // Both messages are cleared first so each call rebuilds them from scratch; the
            // branches below are exclusive, so at most one message is set, and none when there is
            // no table or no active action.
            ErrorMessage.Text = string.Empty;
            RangeMessage.Text = string.Empty;

            if (_tableControl != null && _tableControl.ActiveAction != null)
            {
                if (_tableControl.RowCount == 0)
                {
                    RangeMessage.Text = "No rows available";
                }
                else if (!_tableControl.ActiveAction.IsOutputValid)
                {
                    ErrorMessage.Text = "Active action contains errors";
                }
                else
                {
                    // The test equals Value > RowCount. With 5 rows, 6 gives 5 > 4 and shows "1 -
                    // " plus the quantity text for 5, while 5 gives 4 > 4 and shows nothing; an
                    // input without a value sets no message.
                    if (RowInput.Value.HasValue &&
                        (RowInput.Value.Value < 1 || RowInput.Value.Value - 1 > _tableControl.RowCount - 1))
                    {
                        RangeMessage.Text = "1 - " + Morph.CSContracts.Util.ContractsUtil.QuantityString(_tableControl.RowCount, "row");
                    }
                }
            }

            RowNumberErrors_Update();
        }

        public void PrepareForDisplay()
        {
        }

        #endregion -- Initialization --


        #region -- Control Events --

        private void TableControl_SelectionChanged(object sender, System.EventArgs e)
        {
            UpdateMessages();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Commit();
        }

        private void RowNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (GoButton.IsEnabled) { Commit(); }
                // Return is marked handled whether or not the jump ran, so the key is not routed
                // further.
                e.Handled = true;
            }
        }

        #endregion -- Control Events --


        #region -- Data Events --

        private void RowNumber_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only the range message is reset here; an error message stays until the next
            // UpdateMessages call.
            RangeMessage.Text = string.Empty;

            if (string.IsNullOrEmpty(RowInput.Text))
            {
                // Returning here skips RowNumberErrors_Update, so visibility and enabled states
                // keep their previous values.
                return;
            }

            if (RowInput.Value == null)
            {
                RangeMessage.Text = "Value is invalid";
            }
            else
            {
                // Without a table there is no range to check.
                if (_tableControl != null && (RowInput.Value.Value < 1 || RowInput.Value.Value - 1 > _tableControl.RowCount - 1))
                {
                    RangeMessage.Text = "1 - " + Morph.CSContracts.Util.ContractsUtil.QuantityString(_tableControl.RowCount, "row");
                }
            }

            RowNumberErrors_Update();
        }

        #endregion -- Data Events --


        #region -- Utilities --

        private void RowNumberErrors_Update()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(ErrorMessage.Text), ErrorMessage);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(RangeMessage.Text), RangeMessage);

            // The input is usable only when there are rows. Go also needs an empty range message
            // and a parsed value.
            RowInput.IsEnabled = _tableControl != null && _tableControl.RowCount > 0;
            GoButton.IsEnabled =
                _tableControl != null &&
                string.IsNullOrEmpty(RangeMessage.Text) &&
                RowInput.Value != null;
        }

        private void Commit()
        {
            // Return reaches Commit only while Go is enabled; the parse check is repeated here,
            // and a row below 1 stops it.
            if (!RowInput.ToNullableInt().HasValue)
            {
                return;
            }
            if (RowInput.ToNullableInt().Value < 1)
            {
                return;
            }

            RangeMessage.Text = string.Empty;

            // The 1-based input becomes a 0-based row index in column 0, so entering 3 activates
            // row index 2.
            _tableControl.ActivateColumnAndRow(0, RowInput.ToNullableInt().Value - 1);
            _tableControl.Focus();
            RowNumberErrors_Update();
        }

        #endregion -- Utilities --
    }
}
