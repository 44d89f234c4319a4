/*
 * Builds an editable list of Parquet export column settings by merging a dataset's fields with
 * previously saved columns, and turns the user's choices back into an export column collection.
 * LoadColumns must run first: it fills the shared columns collection and stores the dataset.
 * ApplyDefaultTypes and OnColumnCheckChanged later read that dataset to infer types, which
 * ToColumnType maps from driver export types before the matching item control is refreshed.
 * Settings changes are reported through a change event whose listeners are added and removed with
 * lock-free compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static Morph.Wpf.Common.Utils.WpfUtil;

namespace Views
{
    /// <summary>
    /// Interaction logic for ColumnSelectionView.xaml
    /// </summary>
    internal sealed partial class ColumnSelectionView : UserControl
    {

        #region Constructor and Fields

        public ColumnSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This stays null until LoadColumns runs; SetAllSelected, GetSelectedColumns and
        /// ApplyDefaultTypes use it without a null check.
        /// </summary>
        ObservableCollection<ParquetColumnItem> columns = null;

        MetaDataset metaDataset = null;

        #endregion

        #region Event Delegation

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            SetAllSelected(true);
        }

        private void OnSelectNoneClick(object sender, RoutedEventArgs e)
        {
            SetAllSelected(false);
        }

        private void OnItemChanged(object sender, EventArgs e)
            => OnChanged(e);

        private void OnDefaultTypesClick(object sender, RoutedEventArgs e)
        {
            ApplyDefaultTypes();
        }

        #endregion

        #region Render

        public void LoadColumns
        (
            ExportApacheParquetColumnCollection existingColumns,
            MetaDataset dataset
        )
        {
            // Each call replaces both the collection and the stored dataset, so item edits made
            // since the previous load are dropped.
            columns = new ObservableCollection<ParquetColumnItem>();

            metaDataset = dataset;

            // Limiting the user to cols found in metaDS,
            //  in case 'existingColumns' (ie existing export settings) 
            //  contains cols that can't be found now...

            bool isNotCalculated = !MetaDataset.IsCalculated(metaDataset);

            // An uncalculated dataset contributes no field names, so the second loop flags every
            // saved column as missing.
            var fieldNames = !isNotCalculated ? metaDataset.Dataset.FieldNames.ToList() : new List<string>();

            // Dataset fields come first, in field order; a saved column with the same name keeps
            // its settings, otherwise a fresh item is made. Saved names must be unique, because
            // SingleOrDefault throws on a second match.
            for( int i = 0; i <= fieldNames.Count - 1; i++ )
            {
                // Check if we possibly have existing settings for this column:
                ExportApacheParquetColumn? existing = existingColumns.SingleOrDefault(column => column.Name == fieldNames[i]);

                if( existing != null )
                {
                    // Found column:

                    columns.Add(new ParquetColumnItem(existing, false));
                }
                else
                {
                    // New column:

                    columns.Add(new ParquetColumnItem(fieldNames[i], false, false));
                }
            }

            // There might also be 'missing' columns, saved in prev export activities
            //  (We should show also those, as their settings are needed in a new export activity)
            // Once available again, the export will work, and these settings will be used...

            HashSet<string> knownNames = new HashSet<string>(fieldNames);

            // For example, fields A and B with saved columns B and X give A as new, B with its
            // saved settings, and X appended last and flagged as missing.
            foreach( var column in existingColumns )
            {
                if( !knownNames.Contains(column.Name) )
                {
                    columns.Add(new ParquetColumnItem(column, true));
                }
            }

            columnList.ItemsSource = columns;

            // The select-all bar shows only for an uncalculated dataset, and the field panel only
            // for a calculated one.
            SetVisibility(isNotCalculated, selectAllBar);

            SetVisibility(!isNotCalculated, fieldPanel);
        }

        private void ApplyDefaultTypes ( )
        {
            if( MetaDataset.IsCalculated(metaDataset) )
            {
                // Default types come from the driver with CoerceToString mismatch handling. Only
                // list items that are not missing are updated, so saved-only columns keep their
                // settings.
                var exportColumns = ParquetExportDriver.MakeBasicExportColumns(metaDataset.Dataset.Fields, TypeMismatchHandling.CoerceToString);

                for( int i = 0; i < exportColumns.Length; i++ )
                {
                    var exportColumn = exportColumns[i];

                    var item = columns.SingleOrDefault(c => c.ColumnName == exportColumn.Name);

                    if( (item != null) && !item.IsMissing )
                    {
                        item.Type = ToColumnType(exportColumn.ExportType, out bool isUnsigned);

                        item.IsAdjustedToUTC = exportColumn.IsAdjustedToUTC;

                        item.CanBeNull = exportColumn.IsOptional;

                        item.Unsigned = isUnsigned;

                        // The item's control is looked up so it can redraw the new values, and a
                        // null result is skipped.
                        var control = FindItemControl<ParquetColumnControl>(columnList, item, ResourceStrings.ResolveString(548603254), true);

                        control?.RefreshView();
                    }
                }

                // Poke parent UC about settings:
                OnChanged(EventArgs.Empty);
            }
        }

        private void OnColumnCheckChanged ( object sender, RoutedEventArgs e )
        {
            // The sender must be a CheckBox whose Tag holds its ParquetColumnItem; anything else
            // makes the cast throw.
            var item = (ParquetColumnItem)((CheckBox)sender).Tag;

            // A type is inferred only while it is still Unspecified and the dataset is calculated,
            // so a type already set is never overwritten; the change event fires either way.
            if( (item.Type == ApacheParquetColumnType.Unspecified) && MetaDataset.IsCalculated(metaDataset) )
            {
                Field field = metaDataset.Dataset.GetField(item.ColumnName);

                if( field != null )
                {
                    var (_, _, exportType) = ParquetUtils.DetectBasicExportType(field, 80);

                    item.Type = ToColumnType(exportType, out bool isUnsigned);

                    item.Unsigned = isUnsigned;

                    var control = FindItemControl<ParquetColumnControl>(columnList, item, ResourceStrings.ResolveString(548603254), true);

                    control?.RefreshView();
                }
            }

            // Poke parent UC about settings:
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// isUnsigned is cleared first so the out value is set on every path. For example, UInt16
        /// sets it true and returns Int64, Int8 returns Int32 with it false, and any unlisted type
        /// gives Unspecified.
        /// </summary>
        private static ApacheParquetColumnType ToColumnType ( ParquetExportType exportType, out bool isUnsigned )
        {
            isUnsigned = false;

            switch( exportType )
            {
                case ParquetExportType.Ascii: return ApacheParquetColumnType.String;

                case ParquetExportType.Int8: return ApacheParquetColumnType.Int32;

                case ParquetExportType.UInt8: isUnsigned = true; return ApacheParquetColumnType.Int64;

                case ParquetExportType.Int16: return ApacheParquetColumnType.Int64;

                case ParquetExportType.UInt16: isUnsigned = true; return ApacheParquetColumnType.Int64;

                case ParquetExportType.Int32: return ApacheParquetColumnType.Int64;

                case ParquetExportType.UInt32: isUnsigned = true; return ApacheParquetColumnType.Int64;

                case ParquetExportType.Int64: return ApacheParquetColumnType.Int64;

                case ParquetExportType.UInt64: isUnsigned = true; return ApacheParquetColumnType.Int64;

                case ParquetExportType.Float32: return ApacheParquetColumnType.Float;

                case ParquetExportType.Float64: return ApacheParquetColumnType.Double;

                case ParquetExportType.TimeInMinutes: return ApacheParquetColumnType.Time;

                case ParquetExportType.TimeInSeconds: return ApacheParquetColumnType.Time;

                case ParquetExportType.TimeInMillis: return ApacheParquetColumnType.Time;

                case ParquetExportType.TimeInMicros: return ApacheParquetColumnType.Time;

                case ParquetExportType.TimeInNanos: return ApacheParquetColumnType.Time;

                case ParquetExportType.Date32: return ApacheParquetColumnType.Date;

                default: return ApacheParquetColumnType.Unspecified;
            }
        }

        /// <summary>
        /// This only sets IsSelected on each item, and the view itself raises no change event here.
        /// </summary>
        private void SetAllSelected ( bool selected )
        {
            foreach( var item in columns )
            {
                item.IsSelected = selected;
            }
        }

        #endregion

        #region Access

        public ExportApacheParquetColumnCollection GetSelectedColumns ( )
        {
            ExportApacheParquetColumnCollection? result = new ExportApacheParquetColumnCollection();

            // Selected items are copied in list order: dataset fields first, then missing saved
            // columns.
            foreach( var item in columns )
            {
                if( item.IsSelected )
                {
                    result.Add(item.ToExportColumn());
                }
            }

            return result;
        }

        #endregion

        #region Events

        private EventHandler changed;

        public void AddChangeListener ( EventHandler handler )
        {
            EventHandler? current = this.changed;

            EventHandler? expected;

            // Delegates are immutable, so Combine builds a new one. CompareExchange installs it
            // only if the field still holds the value that was read, and the loop retries with the
            // newer value when another thread changed it first.
            do
            {
                expected = current;

                EventHandler? combined = ( EventHandler )Delegate.Combine(expected, handler);

                current = Interlocked.CompareExchange(ref changed, combined, expected);
            } while( (object)current != (object)expected );
        }

        public void RemoveChangeListener ( EventHandler handler )
        {
            EventHandler? current = this.changed;

            EventHandler? expected;

            do
            {
                expected = current;

                // Delegate.Remove drops the last occurrence of the handler from the invocation
                // list and returns the list unchanged when the handler is absent.
                EventHandler? remaining = ( EventHandler )Delegate.Remove(expected, handler);

                current = Interlocked.CompareExchange(ref changed, remaining, expected);
            } while( (object)current != (object)expected );
        }

        /// <summary>
        /// The field is read once, so a listener removed concurrently cannot null it between the
        /// check and the call.
        /// </summary>
        protected void OnChanged ( EventArgs e )
            => changed?.Invoke(this, e);

        #endregion

    }
}
