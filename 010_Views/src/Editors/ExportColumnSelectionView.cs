/*
 * Builds and manages the list of column rows for a Parquet export from a saved column
 * configuration and the fields of a dataset. LoadColumns must run first, because it creates
 * m_items and stores m_dataset, which every other method reads. Rows come from dataset fields
 * first and then from configured columns that match no field. Type changes, from the reset button
 * or from auto-detection when an entry's validity changes, update rows in place and refresh their
 * realized item controls. Each change is reported through the private SelectionChanged event,
 * which callers reach only through the Add and Remove handler methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Parquet;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ExportColumnSelectionView.xaml
    /// </summary>
    internal sealed partial class ExportColumnSelectionView : UserControl
    {
        /// <summary>
        /// Null until LoadColumns runs; its order is the order of the export columns that
        /// GetSelectedColumns returns.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ExportColumnRow> m_items;
        private MetaDataset m_dataset;

        public ExportColumnSelectionView()
        {
            InitializeComponent();
        }

        private void m_checkAllButton_Click(object sender, RoutedEventArgs e)
        {
            checkAllItems(true);
        }

        private void m_unCheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            checkAllItems(false);
        }

        private void onItemChanged(object sender, EventArgs e)
        {
            RaiseSelectionChanged(e);
        }

        private void m_resetToAutoButton_Click(object sender, RoutedEventArgs e)
        {
            resetColumnTypes();
        }

        public void LoadColumns(ExportApacheParquetColumnCollection configColumns, MetaDataset dataset)
        {
            m_items = new System.Collections.ObjectModel.ObservableCollection<ExportColumnRow>();

            m_dataset = dataset;

            // The flag is true when IsCalculated returns false. In that case no field names are
            // read, so the list holds only the configured columns.
            bool isCalculated = !MetaDataset.IsCalculated(m_dataset);

            List<String> setupColumns = isCalculated ?
                new List<string>() :
                m_dataset.Dataset.FieldNames.ToList();

            for (int i = 0; i <= setupColumns.Count - 1; i++)
            {
                // SingleOrDefault throws if more than one configured column has the same name. It
                // returns null when no configured column matches the field.
                ExportApacheParquetColumn cc = configColumns.SingleOrDefault(dc => dc.Name == setupColumns[i]);
                if (cc != null)
                {
                    // This field has a saved configuration, so the row starts from that
                    // configuration.
                    m_items.Add(new ExportColumnRow(cc, false));
                }
                else
                {
                    // This field has no saved configuration, so the row is built from the field
                    // name alone.
                    m_items.Add(new ExportColumnRow(setupColumns[i], false, false));
                }
            }

            // The set gives a constant-time lookup for the second pass, which would otherwise
            // rescan the list for each configured column.
            var setupColumnsSet = new System.Collections.Generic.HashSet<string>(setupColumns);

            foreach (ExportApacheParquetColumn col in configColumns)
            {
                if (!setupColumnsSet.Contains(col.Name))
                {
                    // Configured columns that match no dataset field are added after all field
                    // rows. They are the only rows created with true as the second argument.
                    m_items.Add(new ExportColumnRow(col, true));
                }
            }

            m_columnsItemsControl.ItemsSource = m_items;

            // NoticePanel shows when the dataset is not calculated, and EmptyBlock shows when it
            // is.
            WpfUtil.SetVisibility(isCalculated, NoticePanel);
            WpfUtil.SetVisibility(!isCalculated, EmptyBlock);
        }

        private void resetColumnTypes()
        {
            // Nothing happens for a dataset that is not calculated, because basic export columns
            // are built from its fields.
            if (MetaDataset.IsCalculated(m_dataset))
            {
                ParquetExportColumn[] parquetColumns = ParquetExportDriver.MakeBasicExportColumns(
                        m_dataset.Dataset.Fields,
                        TypeMismatchHandling.CoerceFailingValues);

                for (int i = 0; i < parquetColumns.Length; i++)
                {
                    ParquetExportColumn col = parquetColumns[i];

                    // Rows are matched by exact column name. A field with no row, or a row marked
                    // IsMissing, keeps its current settings.
                    ExportColumnRow ece = m_items.SingleOrDefault(d => d.ColumnName == col.Name);

                    if (ece != null && !ece.IsMissing)
                    {
                        bool unsigned;

                        ece.Type = resolveToNode(col.ExportType, out unsigned);
                        ece.IsAdjustedToUTC = col.IsAdjustedToUTC;
                        ece.CanBeNull = col.IsOptional;
                        ece.Unsigned = unsigned;

                        // FindItemControl can return null when the row's container has not been
                        // generated, so the refresh is conditional.
                        ExportColumnItemControl control = WpfUtil.FindItemControl<ExportColumnItemControl>(m_columnsItemsControl, ece, "columnEntryControl", true);

                        control?.OnEntryChanged();
                    }
                }

                // Raised once after all rows are updated, not once per row.
                RaiseSelectionChanged(EventArgs.Empty);
            }
        }

        private void onColumnEntryValidityChanged(object sender, RoutedEventArgs e)
        {
            // The sender must be a CheckBox whose Tag holds the row, or the casts throw.
            ExportColumnRow ece = (ExportColumnRow)((CheckBox)sender).Tag;

            // Only rows still set to AutoDetect get a concrete type, and only when the dataset has
            // fields to inspect.
            if (ece.Type == ApacheParquetColumnType.AutoDetect && MetaDataset.IsCalculated(m_dataset))
            {
                Morph.FSContracts.Field fld = m_dataset.Dataset.GetField(ece.ColumnName);

                if (fld != null)
                {
                    var result = ParquetUtils.DetectBasicExportType(fld, 80);

                    bool unsigned;

                    ece.Type = resolveToNode(result.Item3, out unsigned);
                    ece.Unsigned = unsigned;

                    ExportColumnItemControl control = WpfUtil.FindItemControl<ExportColumnItemControl>(m_columnsItemsControl, ece, "columnEntryControl", true);

                    control?.OnEntryChanged();
                }
            }

            // Raised on every validity change, whether or not a type was detected.
            RaiseSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Collapses the sized integer types into Integer and reports sign through the out flag.
        /// For example, UInt16 returns Integer with unsigned set to true, and Int16 returns Integer
        /// with unsigned set to false. Json, Enum, Uuid and Utf8 all become String, and any
        /// unlisted type becomes AutoDetect.
        /// </summary>
        private static ApacheParquetColumnType resolveToNode(ParquetExportType type, out bool unsigned)
        {
            unsigned = false;

            switch (type)
            {
                case ParquetExportType.Boolean: return ApacheParquetColumnType.Boolean;
                case ParquetExportType.Date: return ApacheParquetColumnType.Date;
                case ParquetExportType.UInt8: unsigned = true; return ApacheParquetColumnType.Integer;
                case ParquetExportType.Int8: return ApacheParquetColumnType.Integer;
                case ParquetExportType.UInt16: unsigned = true; return ApacheParquetColumnType.Integer;
                case ParquetExportType.Int16: return ApacheParquetColumnType.Integer;
                case ParquetExportType.UInt32: unsigned = true; return ApacheParquetColumnType.Integer;
                case ParquetExportType.Int32: return ApacheParquetColumnType.Integer;
                case ParquetExportType.UInt64: unsigned = true; return ApacheParquetColumnType.Integer;
                case ParquetExportType.Int64: return ApacheParquetColumnType.Integer;
                case ParquetExportType.Float: return ApacheParquetColumnType.Float;
                case ParquetExportType.Double: return ApacheParquetColumnType.Double;
                case ParquetExportType.String: return ApacheParquetColumnType.String;
                case ParquetExportType.Utf8: return ApacheParquetColumnType.String;
                case ParquetExportType.Json:
                case ParquetExportType.Enum:
                case ParquetExportType.Uuid: return ApacheParquetColumnType.String;
                case ParquetExportType.Timestamp: return ApacheParquetColumnType.DateTime;
                default: return ApacheParquetColumnType.AutoDetect;
            }
        }

        /// <summary>
        /// Returns TRUE if at least one column is selected and all the selected entries are valid.
        /// Brings the first invalid entry that it finds into view.
        /// </summary>
        public bool ValidateSelection(Action preErrorAction)
        {
            if (!m_items.Any(ac => ac.IsSelected))
            {
                // The pre-error action runs before the error dialog opens, on both failure paths.
                preErrorAction?.Invoke();

                DialogHelper.ShowError("Please select 1 or more columns to be included in the export.", this);
                return false;
            }

            foreach (var ce in m_items)
            {
                if (ce.IsSelected)
                {
                    // Only rows whose item control has been generated can be checked. A selected
                    // row without a control passes validation.
                    ExportColumnItemControl cec = WpfUtil.FindItemControl<ExportColumnItemControl>(m_columnsItemsControl, ce, "columnEntryControl", true);

                    if (cec != null && !cec.IsValid)
                    {
                        preErrorAction?.Invoke();

                        // Checking stops at the first invalid entry, so only that entry is
                        // scrolled into view.
                        cec.BringIntoView();

                        DialogHelper.ShowError("A column has errors in it.  Please repair them and try to Apply again.", this);
                        return false;
                    }
                }
            }

            return true;
        }

        private void checkAllItems(bool isChecked)
        {
            foreach (ExportColumnRow entry in m_items)
            {
                entry.IsSelected = isChecked;
            }
        }

        public Morph.CSContracts.Actions.ExportApacheParquetColumnCollection GetSelectedColumns()
        {
            Morph.CSContracts.Actions.ExportApacheParquetColumnCollection exportColumns = new Morph.CSContracts.Actions.ExportApacheParquetColumnCollection();

            foreach (ExportColumnRow entry in m_items)
            {
                if (entry.IsSelected)
                {
                    // Output order follows m_items: dataset fields first, then the extra
                    // configured columns.
                    exportColumns.Add(entry.GetColumnConfig());
                }
            }

            return exportColumns;
        }

        public void AddSelectionChangedHandler(EventHandler handler)
        {
            SelectionChanged += handler;
        }

        public void RemoveSelectionChangedHandler(EventHandler handler)
        {
            SelectionChanged -= handler;
        }

        /// <summary>
        /// The event stays private, so outside code can subscribe only through the two handler
        /// methods above.
        /// </summary>
        private event EventHandler SelectionChanged;

        private void RaiseSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }
    }
}
