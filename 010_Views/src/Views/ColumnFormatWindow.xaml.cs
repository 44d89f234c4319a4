/*
 * Lets the user choose one format for a list of columns and applies it. The columns list is set
 * through the constructor or SetColumns and is read by both methods. RefreshContent sets the combo
 * box and status text from that list. Changing the selection does three things: it passes old and
 * new formats as a ChangeList to gdj().osl, sets every column's Format, and refreshes aggregates
 * whose charts use a changed column.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    internal sealed partial class ColumnFormatEditor : EditorBase
    {
        /// <summary>
        /// Stays null until SetColumns runs; RefreshContent handles null the same as an empty list
        /// by disabling the combo box.
        /// </summary>
        List<Column> m_Columns = null;

        public ColumnFormatEditor()
        {
            InitializeComponent();
        }

        public ColumnFormatEditor(List<Column> columns) : this()
        {
            SetColumns(columns);
        }

        public List<Column> GetColumns()
        {
            return m_Columns;
        }

        public void SetColumns(List<Column> columns)
        {
            m_Columns = columns;
        }

        public override void RefreshContent()
        {
            if(CollectionUtil.IsListNullOrEmpty(GetColumns()))
            {
                FormatComboBox.IsEnabled = false;
                StatusText.Text = StringTable.fsk(-891088528);
                return;
            }
            FormatComboBox.IsEnabled = true;

            // Unhooked so that setting SelectedIndex below does not run OnListChanged and record a
            // change; it is hooked again at the end.
            FormatComboBox.SelectionChanged -= OnListChanged;

            // The combo index is the ColumnFormat value cast to int. If the formats differ (e.g.
            // two columns with different formats), index -1 shows no selection.
            if(GetColumns().All (c => c.Format == GetColumns()[0].Format))
            {
                FormatComboBox.SelectedIndex = (int)GetColumns()[0].Format;
            }
            else
            {
                FormatComboBox.SelectedIndex = -1;
            }

            if(GetColumns().Count == 1)
            {
                StatusText.Text = StringTable.fsk(-891088550) + GetColumns()[0].Name;
            }
            else
            {
                StatusText.Text = StringTable.fsk(-891088599);
            }

            FormatComboBox.SelectionChanged += OnListChanged;
        }

        void OnListChanged(object sender, 
                           ConnectorErrorEventArgs e)
        {
            // The ChangeList is only built when at least one column differs from the selection.
            var isChanged = 
                GetColumns().Any(c => c.Format != (ColumnFormat)FormatComboBox.SelectedIndex);

            if(isChanged)
            {
                var snapshot = new ChangeList();
                foreach(var column in GetColumns())
                {
                    snapshot.Add(new ChangeRecord(column, 
                                 StringTable.fsk(-891088592),
                                 column.Format, 
                                 (ColumnFormat)FormatComboBox.SelectedIndex));
                }
                gdj().osl(
                    new CommandAction(
                        gdj(), 
                        snapshot,
                        null));
            }

            // This runs even when nothing differed, so every column ends up with the selected
            // format.
            GetColumns().ForEach(col => col.Format = (ColumnFormat)FormatComboBox.SelectedIndex);

            gdj().oto().UpdateGrid(true);

            // Aggregates are looked up only for the first column's table.
            var aggregates = 
                gdj().ote(GetColumns()[0].Table);

            var columnNames = GetColumns().Select(col => col.Name).ToArray();
            foreach(var aggregate in aggregates)
            {
                var refreshNeeded = false;

                // A refresh is checked for only when bfw() is true. The first series' column name
                // is checked first, then the first category's.
                if(aggregate.GetChartState().bfw())
                {
                    if(aggregate.GetChartState().bdu().bxc().Any())
                    {
                        var series =
                            (Series)aggregate.GetChartState().bdu().bxc()[0].chs();
                        if(columnNames.Contains(series.ColumnName))
                        {
                            refreshNeeded = true;
                        }
                    }

                    if(!refreshNeeded &&
                       aggregate.GetChart().Categories.Any())
                    {
                        var categories =
                            aggregate.GetChart().Categories[0];
                        if(columnNames.Contains(categories.ColumnName))
                        {
                            refreshNeeded = true;
                        }
                    }
                }

                if(refreshNeeded)
                {
                    aggregate.Refresh();
                }
            }

            gdj().osm();
        }
    }
}
