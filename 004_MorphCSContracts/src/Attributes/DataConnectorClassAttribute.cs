/*
 * Marks a class as a data connector and carries its class name, data source type, category and
 * editability for code that reads the attribute by reflection.
 */
namespace Morph.CSContracts.Attributes
{
    /// <summary>
    /// AttributeUsage limits it to classes, and because AllowMultiple is left at its default, a
    /// class can carry it only once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataConnectorClassAttribute : Attribute
    {
        private bool isEditableValue = true;
        private string classValue = string.Empty;
        private string dataSourceTypeValue = string.Empty;
        private string categoryNameValue = string.Empty;

        /// <summary>
        /// When omitted, the category defaults to an empty string and editability to true.
        /// </summary>
        public DataConnectorClassAttribute(string className, string dataSourceType, string categoryName = "", bool isEditable = true)
        {
            this.Class = className;
            this.DataSourceType = dataSourceType;
            this.CategoryName = categoryName;
            this.IsEditable = isEditable;
        }

        public string Class
        {
            get { return classValue; }
            set { classValue = value; }
        }

        public string DataSourceType
        {
            get { return dataSourceTypeValue; }
            set { dataSourceTypeValue = value; }
        }

        public string CategoryName
        {
            get { return categoryNameValue; }
            set { categoryNameValue = value; }
        }

        public bool IsEditable
        {
            get { return isEditableValue; }
            set { isEditableValue = value; }
        }
    }
}
