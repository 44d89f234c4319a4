using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for FixedWidthColumnsControl.xaml
    /// </summary>
    internal sealed partial class FixedWidthColumnsControl
    {
        /// <summary>
        /// When true, each row shows its read-only value box instead of the editable name box, and
        /// FillColumnValues is allowed to write values.
        /// </summary>
        private bool _isEmpty;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedWidthColumnsControl"/> class.
        /// </summary>
        public FixedWidthColumnsControl() {
            InitializeComponent();

            ColumnsList.ItemContainerGenerator.StatusChanged += OnContainersStatusChanged;
        }

        /// <summary>
        /// Occurs when a column is removed.
        /// </summary>
        public event Morph.CSContracts.ObjectEventHandler<FixedWidthColumn> ColumnRemoved;

        /// <summary>
        /// Occurs when a column was edited.
        /// </summary>
        public event EventHandler ColumnEdited;

        /// <summary>
        /// Gets whether the source holds no data.
        /// </summary>
        /// <returns><see langword="true"/> if the source is empty; otherwise <see langword="false"/>.</returns>
        public bool GetIsEmpty() => _isEmpty;

        /// <summary>
        /// Sets whether the source holds no data.
        /// </summary>
        /// <param name="value">if <see langword="true"/> the source is empty.</param>
        public void SetIsEmpty( bool value ) => _isEmpty = value;

        /// <summary>
        /// Focuses the column input.
        /// </summary>
        public void FocusFirstInput() => ColumnInput.Focus();

        /// <summary>
        /// Refreshes the column list.
        /// </summary>
        public void RefreshColumns() => WpfUtil.RefreshItemsControl( ColumnsList );

        /// <summary>
        /// Gets the columns.
        /// </summary>
        /// <returns>The column collection.</returns>
        public FixedWidthColumnCollection GetColumns() => ( FixedWidthColumnCollection ) ColumnsList.ItemsSource;

        /// <summary>
        /// Sets the columns.
        /// </summary>
        /// <param name="value">The column collection.</param>
        public void SetColumns( FixedWidthColumnCollection value ) {
            ColumnsList.ItemsSource = value;
            UpdateVisibility();
        }

        /// <summary>
        /// Fills the value boxes of the columns with the given values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="skipLast">if <see langword="true"/> the last value is not used.</param>
        public void FillColumnValues( List<string> values, bool skipLast ) {
            // Values are written only in the empty-source mode, because only then are the value
            // boxes visible.
            if ( !GetIsEmpty() )
                return;

            if ( !CollectionUtil.IsListNullOrEmpty( values ) ) {
                // With skipLast the final value is dropped; for 5 values the last index is 3, so 4
                // boxes are filled. One value with skipLast fills none.
                var last = skipLast ? values.Count - 2 : values.Count - 1;
                for ( var i = 0; i <= last; i++ ) {
                    // Extra values beyond the number of columns are ignored.
                    if ( i > GetColumns().Count - 1 )
                        break;

                    var item = ColumnsList.Items[i];
                    // The third argument of FindItemControl is a lookup key from the string table;
                    // the same key picks the value box in OnContainersStatusChanged.
                    WpfUtil.FindItemControl<TextBox>( ColumnsList, item, StringTable.Get( -891091376 ), true ).Text = values[i];

                    if ( i > ColumnsList.Items.Count - 1 )
                        break;
                }
            }
        }

        /// <summary>
        /// Shows either the empty panel or the column list.
        /// </summary>
        public void UpdateVisibility() {
            // Exactly one of the empty panel and the list is visible; this needs a non-null column
            // collection.
            WpfUtil.SetVisibility( !GetColumns().Any(), EmptyPanel );
            WpfUtil.SetVisibility( GetColumns().Any(), ColumnsList );
        }

        /// <summary>
        /// Raises the <see cref="ColumnRemoved"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        private void RaiseColumnRemoved( Morph.CSContracts.ObjectEventArgs<FixedWidthColumn> e ) => ColumnRemoved?.Invoke( this, e );

        /// <summary>
        /// Raises the <see cref="ColumnRemoved"/> event for the given column.
        /// </summary>
        /// <param name="column">The removed column.</param>
        private void OnColumnRemoved( FixedWidthColumn column ) => RaiseColumnRemoved( new Morph.CSContracts.ObjectEventArgs<FixedWidthColumn>( column ) );

        /// <summary>
        /// Raises the <see cref="ColumnEdited"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        private void OnColumnEdited( EventArgs e ) => ColumnEdited?.Invoke( this, e );

        private void OnContainersStatusChanged( object sender, EventArgs e ) {
            // Row containers only exist once generation finishes; looking up templated boxes
            // earlier would find nothing.
            if ( ColumnsList.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated )
                return;

            foreach ( var item in ColumnsList.Items ) {
                var editBox = WpfUtil.FindItemControl<TextBox>( ColumnsList, item, StringTable.Get( -891091390 ), true );
                var valueBox = WpfUtil.FindItemControl<TextBox>( ColumnsList, item, StringTable.Get( -891091376 ), true );
                // The value box and the edit box always have opposite visibility, both driven by
                // the empty-source flag.
                WpfUtil.SetVisibility( GetIsEmpty(), valueBox );
                WpfUtil.SetVisibility( !GetIsEmpty(), editBox );
            }
        }

        private void OnColumnKeyDown( object sender, KeyEventArgs e ) {
            if ( e.Key == Key.Return )
                OnColumnEdited( EventArgs.Empty );
        }

        private void OnColumnLostFocus( object sender, RoutedEventArgs e ) => OnColumnEdited( EventArgs.Empty );

        private void OnAddColumnClick( object sender, RoutedEventArgs e ) {
            GetColumns().Add( new FixedWidthColumn() );
            UpdateVisibility();
        }

        private void OnRemoveColumnClick( object sender, RoutedEventArgs e ) {
            var column = ( FixedWidthColumn ) ( ( ImageButton ) sender ).Tag;
            // Listeners are notified before removal, while the column is still in the collection.
            OnColumnRemoved( column );
            GetColumns().Remove( column );
            UpdateVisibility();
        }
    }
}
