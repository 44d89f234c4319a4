/*
 * Edits the columns of a table one at a time in a modal dialog, with Next and Previous stepping
 * through the column list. On load the dialog finds the column's position in the list and calls
 * __InitColumn, which fills the data type combo from the SQL dialect and copies the column into
 * the controls. OK, Next and Previous first run __CommitColumn, which validates, writes the
 * controls back into the column and rebuilds its SQL expression. If validation fails, the dialog
 * stays on the same column. Changing the data type swaps the property set between the column's
 * cached original values and defaults for the new type.
 */
using Editors;
using Morph.Controls;
using Morph.Server.Sdk.Helper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ColumnEditDialog.xaml
    /// </summary>
    internal sealed partial class ColumnEditDialog : DialogWindowBase
    {
        public ColumnEditDialog()
        {
            InitializeComponent();
        }

        #region Private API

        #region Properties

        /// <summary>
        /// The list that Next and Previous move through; Column is expected to be one of its
        /// entries, because Load finds it with IndexOf.
        /// </summary>
        private List<TableColumn> ___Columns;

        private TableColumn ___Column;

        private SqlDialectBase ___SqlDialect;

        /// <summary>
        /// Clone of the loaded column's property values, kept so that reselecting the column's
        /// original type brings those values back instead of defaults.
        /// </summary>
        private DataTypePropertyValueCollection ___PropsCache;

        /// <summary>
        /// Property set shown in the properties control and assigned to the column on commit; it is
        /// either the same instance as ___PropsCache or a fresh set built from the selected type.
        /// </summary>
        private DataTypePropertyValueCollection ___PersistedProps;

        /// <summary>
        /// Position of Column in the column list, which decides whether Next and Previous are
        /// enabled.
        /// </summary>
        private int ___Index;

        #endregion

        #region Methods

        private void __InitColumn()
        {
            // Detaches the handler while the combo is refilled and its value set, so these
            // programmatic changes do not run __SyncProps and replace the freshly cloned
            // properties with type defaults.
            this.___CboDataType.SelectionChanged -= this.___CboDataType_SelectionChanged;

            // Refills the type list from the dialect on each load, so the column's type name is
            // selected against the current items.
            this.__InitCommon();
            this.columnNameText.Text = this.Column.ColumnName;
            this.__SetInCustomMode(this.Column.IsCustom);

            if (this.Column.IsCustom)
            {
                // Custom columns restore only the definition; the type, flags and properties keep
                // whatever the controls last held and are hidden by __InitControls.
                this.__SetDefinition(this.Column.Definition);
            }
            else
            {
                // Works on a clone, so the column keeps its own collection object until a commit
                // assigns ___PersistedProps back to it.
                this.___PropsCache = this.Column.PropertyValues.Clone();
                this.___PersistedProps = this.___PropsCache;

                this.__SetNotNull(this.Column.IsNotNull);
                this.__SetUnique(this.Column.IsUnique);
                // Selects by name; if no item matches, the selected item is null and
                // __InitProperties falls back to SetNoProps.
                this.__SetDataTypeName(this.Column.DataTypeName);
                this.__InitProperties();
            }
            this.__InitControls();

            // Reattached last, so only selections made after loading resync the properties.
            this.___CboDataType.SelectionChanged += this.___CboDataType_SelectionChanged;
        }

        /// <summary>
        /// Custom mode only requires a definition; standard mode requires a selected type and
        /// property values that the properties control accepts.
        /// </summary>
        private bool __ValidateInput()
        {
            if (this.__IsInCustomMode())
            {
                return this.definitionTextBox.ValidateRequired(this.Translate(StringTable.Get(1647274079)), false, null);
            }
            if (!this.___CboDataType.ValidateSelection(this.Translate(StringTable.Get(1647274094)), null))
            {
                return false;
            }
            if (!this.___Custom.ValidateProps())
            {
                return false;
            }
            return true;
        }

        private bool __CommitColumn()
        {
            if (!this.__ValidateInput())
            {
                return false;
            }
            // Only the fields of the chosen mode are copied below, so the column keeps its stored
            // values for the other mode.
            this.Column.IsCustom = this.__IsInCustomMode();

            if (this.__IsInCustomMode())
            {
                this.Column.Definition = this.__GetDefinition();
            }
            else
            {
                this.Column.DataTypeName = this.__GetDataTypeName();
                this.Column.IsNotNull = this.__GetNotNull();
                this.Column.IsUnique = this.__GetUnique();
                // Called before ___PersistedProps is assigned, so whatever the properties control
                // commits is in place before the column takes the collection.
                this.___Custom.CommitProps();
                this.Column.PropertyValues = this.___PersistedProps;
            }

            // Recomputed on every commit from the column's stored fields, including those of the
            // unused mode, with IsCustom passed alongside them.
            this.Column.SqlExpression = AdvancedColumn.GetSqlExpression(this.GetSqlDialect(), this.Column.IsCustom, this.Column.Definition, this.Column.DataTypeName, this.Column.PropertyValues, this.Column.IsNotNull, this.Column.IsUnique);

            return true;
        }

        #region Common

        private void __InitCommon()
        {
            var _DataTypes = this.GetSqlDialect().GetDataTypes();
            this.___CboDataType.Items.Clear();
            foreach (var _DataType in _DataTypes)
            {
                this.___CboDataType.Items.Add(_DataType);
            }
        }
        #endregion

        #region Simple
        private void __SyncProps()
        {
            // Example: a column of type X switched to Y gets Y's defaults; switching back to X
            // reuses the clone taken in __InitColumn, and the set built for Y is dropped.
            if (this.___PropsCache != null && this.Column.DataTypeName == this.__GetDataTypeName())
            {
                //Selecting the original type used in the column, restore original custom values...
                this.___PersistedProps = this.___PropsCache;
            }
            else
            {
                this.___PersistedProps = DataTypePropertyValueCollection.FromDataType(this.__GetSelectedType());
            }
        }

        private void __InitProperties()
        {
            // Null when nothing is selected or the selected item is not a DataType.
            if (this.__GetSelectedType() != null)
            {
                this.___Custom.SetProps(this.__GetSelectedType().Props, this.___PersistedProps);
            }
            else
            {
                this.___Custom.SetNoProps();
            }
        }

        private void __InitControls()
        {
            // Custom mode shows only the definition editor and the status text; standard mode
            // shows the type, flags and properties control.
            WpfUtil.SetVisibility(this.__IsInCustomMode(), this.definitionLabel, this.definitionTextBox, this.statusText);
            WpfUtil.SetVisibility(!this.__IsInCustomMode(), this.dataTypeLabel, this.___CboDataType, this.notNullCheckBox, this.uniqueCheckBox, this.___Custom);

            WpfUtil.EnableControls(this.__IsNextAllowed(), this.nextButton);
            WpfUtil.EnableControls(this.__IsPrevAllowed(), this.previousButton);
        }

        private bool __IsNextAllowed()
        {
            // Example: with three columns, index 2 gives 2 < 2, which is false, so Next is
            // disabled on the last column.
            return this.___Index < this.GetColumnList().Count - 1;
        }

        private bool __IsPrevAllowed()
        {
            return this.___Index > 0;
        }

        private void __MoveNext()
        {
            // Commits only when a move is possible; if validation fails, the index and the loaded
            // column stay unchanged.
            if (this.__IsNextAllowed() && this.__CommitColumn())
            {
                this.___Index++;
                // Column becomes the list entry itself, so later commits write into the caller's
                // list objects.
                this.Column = this.GetColumnList()[this.___Index];
                this.__InitColumn();
            }
        }

        private void __MovePrevious()
        {
            if (this.__IsPrevAllowed() && this.__CommitColumn())
            {
                this.___Index--;
                this.Column = this.GetColumnList()[this.___Index];
                this.__InitColumn();
            }
        }
        private void ___BtnNext_Click(Object sender, RoutedEventArgs e)
        {
            this.__MoveNext();
        }

        private void ___BtnPrevious_Click(Object sender, RoutedEventArgs e)
        {
            this.__MovePrevious();
        }

        private void ___Custom_CustomPropertiesChanged(Object sender, Morph.CSContracts.StringEventArgs e)
        {
            // A property edit re-runs visibility and the Next/Previous enabling.
            this.__InitControls();
        }

        private void ___CboDataType_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.__SyncProps();
                this.__InitProperties();
            }
            catch (Exception ex)
            {
                // Errors raised while resyncing are reported here and do not escape the event
                // handler.
                this.__HandleException(ex, null);
            }
        }

        private void ___BtnOK_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.__CommitColumn())
                {
                    // Setting DialogResult closes the modal dialog, so EditColumn returns true;
                    // when validation fails, the dialog stays open.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                this.__HandleException(ex, null);
            }
        }

        #endregion

        #region Controls
        private bool __IsInCustomMode()
        {
            // Index 1 of the kind selector is custom mode, and index 0 is standard mode.
            return this.columnKindSelector.SelectedIndex == 1;
        }
        private void __SetInCustomMode(bool on)
        {
            this.columnKindSelector.SelectedIndex = on ? 1 : 0;
        }

        private bool __GetNotNull()
        {
            return this.notNullCheckBox.IsChecked.Value;
        }
        private void __SetNotNull(bool on)
        {
            this.notNullCheckBox.IsChecked = on;
        }

        private bool __GetUnique()
        {
            return this.uniqueCheckBox.IsChecked.Value;
        }
        private void __SetUnique(bool on)
        {
            this.uniqueCheckBox.IsChecked = on;
        }

        private string __GetDataTypeName()
        {
            return this.___CboDataType.SelectedValue as string;
        }
        private void __SetDataTypeName(string s)
        {
            this.___CboDataType.SelectedValue = s;
        }

        private DataType __GetSelectedType()
        {
            return this.___CboDataType.SelectedItem as DataType;
        }

        private string __GetDefinition()
        {
            // Trimmed on read, so surrounding whitespace is never stored in the column definition.
            return this.definitionTextBox.Text.Trim();
        }
        private void __SetDefinition(string s)
        {
            this.definitionTextBox.Text = s;
        }
        #endregion

        #endregion

        #region Static API

        /// <summary>
        /// Returns true only when the dialog is closed through OK; columns already committed by
        /// Next or Previous stay changed even if the dialog is then cancelled.
        /// </summary>
        public static bool EditColumn(TableColumn column, List<TableColumn> columns, SqlDialectBase sqlDialect, Window parent)
        {
            var _Dialog = new ColumnEditDialog()
            {
                Column = column,
            };
            _Dialog.SetColumnList(columns);
            _Dialog.SetSqlDialect(sqlDialect);
            _Dialog.Owner = parent;

            return _Dialog.ShowDialog().Value;
        }

        #endregion

        #endregion

        #region Properties

        public List<TableColumn> GetColumnList()
        {
            return this.___Columns;
        }

        public void SetColumnList(List<TableColumn> e)
        {
            this.___Columns = e;
        }

        public TableColumn Column
        {
            get { return this.___Column; }
            set { this.___Column = value; }
        }

        public SqlDialectBase GetSqlDialect()
        {
            return this.___SqlDialect;
        }

        public void SetSqlDialect(SqlDialectBase e)
        {
            this.___SqlDialect = e;
        }

        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after base initialization, so the window keeps its set size instead of sizing
            // itself to its content.
            this.SizeToContent = SizeToContent.Manual;
        }

        private void EditAdvancedColumnDialog_Loaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                // IndexOf returns -1 when Column is not in the list, which disables Previous.
                this.___Index = this.GetColumnList().IndexOf(this.Column);
                this.__InitColumn();
             }
            catch (Exception ex)
            {
                this.__HandleException(ex, null);
            }
        }
    }
}
