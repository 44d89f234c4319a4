using System.ComponentModel;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.AdvancedDataTypes;

namespace Morph.CSContracts.WpfContracts
{
    /// <summary>
    /// One row of the advanced columns editor (the SQL create command's column types): an advanced
    /// column's settings while they are edited, whether it is chosen, its dataset field, and the SQL
    /// expression shown for it. An unknown row is one whose type the current dialect cannot express;
    /// it is not editable.
    /// </summary>
    public sealed class ColumnViewModel : INotifyPropertyChanged
    {
        private bool isSelected;
        private string sqlExpression;
        private bool isEditable;

        public ColumnViewModel(string columnName, bool isSelected, string dataTypeName, string definition,
            DataTypePropertyValueCollection propertyValues, bool isNotNull, bool isUnique, string sqlExpression,
            bool isCustom, bool isMissing, bool isEditable, bool isUnknown, int fieldIndex)
        {
            ColumnName = columnName;
            this.isSelected = isSelected;
            DataTypeName = dataTypeName;
            Definition = definition;
            PropertyValues = propertyValues;
            IsNotNull = isNotNull;
            IsUnique = isUnique;
            this.sqlExpression = sqlExpression;
            IsCustom = isCustom;
            IsMissing = isMissing;
            this.isEditable = isEditable;
            IsUnknown = isUnknown;
            FieldIndex = fieldIndex;
        }

        /// <summary>
        /// The row of a saved column. Without a dialect the type name stands as the expression; a
        /// type the dialect cannot express makes the row unknown and not editable.
        /// </summary>
        public static ColumnViewModel FromAdvancedColumn(AdvancedColumn column, ISqlDialect dialect, bool isSelected, bool isMissing, int fieldIndex)
        {
            var item = new ColumnViewModel(column.Name, isSelected, column.DataTypeName, column.Definition, column.PropertyValues.Clone(),
                column.IsNotNull, column.IsUnique, string.Empty, column.IsCustom, isMissing, dialect != null, false, fieldIndex);
            try
            {
                item.SqlExpression = column.IsCustom || dialect != null
                    ? AdvancedColumn.GetSqlExpression(dialect, column.IsCustom, column.Definition, column.DataTypeName, column.PropertyValues, column.IsNotNull, column.IsUnique)
                    : column.DataTypeName;
            }
            catch
            {
                item.SqlExpression = AdvancedColumn.FormatAsUnknownDataType(column.DataTypeName);
                item.IsEditable = false;
                item.IsUnknown = true;
            }
            return item;
        }

        public string ColumnName { get; set; }

        public string DataTypeName { get; set; }

        public string Definition { get; set; }

        public DataTypePropertyValueCollection PropertyValues { get; set; }

        public bool IsNotNull { get; set; }

        public bool IsUnique { get; set; }

        public bool IsCustom { get; set; }

        public bool IsMissing { get; set; }

        public bool IsUnknown { get; set; }

        /// <summary>
        /// The column's index among the dataset's fields (-1 when it has none).
        /// </summary>
        public int FieldIndex { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public string SqlExpression
        {
            get => sqlExpression;
            set { sqlExpression = value; OnPropertyChanged(nameof(SqlExpression)); }
        }

        public bool IsEditable
        {
            get => isEditable;
            set { isEditable = value; OnPropertyChanged(nameof(IsEditable)); }
        }

        public ColumnViewModel Clone()
        {
            return new ColumnViewModel(ColumnName, IsSelected, DataTypeName, Definition, PropertyValues?.Clone(), IsNotNull, IsUnique,
                SqlExpression, IsCustom, IsMissing, IsEditable, IsUnknown, FieldIndex);
        }

        /// <summary>
        /// Copies every setting onto the other row (the edited copy back onto the listed one).
        /// </summary>
        public void CopyTo(ColumnViewModel other)
        {
            other.ColumnName = ColumnName;
            other.IsSelected = IsSelected;
            other.DataTypeName = DataTypeName;
            other.Definition = Definition;
            other.PropertyValues = PropertyValues;
            other.IsNotNull = IsNotNull;
            other.IsUnique = IsUnique;
            other.SqlExpression = SqlExpression;
            other.IsCustom = IsCustom;
            other.IsMissing = IsMissing;
            other.IsEditable = IsEditable;
            other.IsUnknown = IsUnknown;
            other.FieldIndex = FieldIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
