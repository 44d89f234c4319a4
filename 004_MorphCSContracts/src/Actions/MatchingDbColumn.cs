using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Localization;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Class used to map a database column name to a value.
    /// </summary>
    public class MatchingDbColumn : IXmlPersistable
    {
        /// <summary>
        /// Both constructors set this, so it is non-null unless a caller assigns null. Read, Save
        /// and Clone dereference it.
        /// </summary>
        private TypifiedText _columnNameOrValue;
        private string _dbColumnName = string.Empty;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public MatchingDbColumn()
        {
            // A new mapping starts as an empty List-typed text.
            ColumnNameOrValue = new TypifiedText(TypifiedTextType.List);
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="dbColumnName">Databse column name.</param>
        /// <param name="columnNameOrValue">Column name or constant value to map to the database column.</param>
        public MatchingDbColumn(string dbColumnName, string columnNameOrValue)
        {
            DbColumnName = dbColumnName;
            // The value is wrapped as List type. Whether it counts as a column, parameter or
            // constant is decided by TypifiedText.
            ColumnNameOrValue = new TypifiedText(columnNameOrValue, TypifiedTextType.List);
        }

        /// <summary>
        /// Database column name.
        /// </summary>
        public string DbColumnName
        {
            get { return _dbColumnName; }
            set { _dbColumnName = value; }
        }

        /// <summary>
        /// Column name or constant value to map to the database column.
        /// </summary>
        public TypifiedText ColumnNameOrValue
        {
            get { return _columnNameOrValue; }
            set { _columnNameOrValue = value; }
        }

        /// <summary>
        /// Validates our properties.
        /// </summary>
        /// <param name="res">The ValidationResult object that we will return as a result.</param>
        /// <param name="parameters">List of all defined input parameters.</param>
        /// <param name="metaDataset">Internal computed metaDataset.</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, DbColumnName, DisplayText.alr(14766860));
            ColumnNameOrValue.ValidateProperties(res, DisplayText.alr(14782531), true, parameters, metaDataset);
        }

        /// <summary>
        /// Reads data for this element from an XML element.
        /// </summary>
        /// <param name="data">The XML element that contains the data.</param>
        public void Read(XElement data)
        {
            DbColumnName = XmlUtil.GetXAttributeValue(data, DisplayText.alr(14782553), true);
            // Read fills the existing ColumnNameOrValue instance rather than creating a new one.
            ColumnNameOrValue.Read(data.Element(DisplayText.alr(14782636)));
        }

        /// <summary>
        /// Converts this object into XML inside the specified parent element.
        /// </summary>
        /// <param name="name">The name of the parent node to create.</param>
        /// <returns>The created element containing all the data.</returns>
        public XElement Save(string name)
        {
            // DbColumnName is always written, even when empty, unlike the optional string
            // attributes of the actions.
            var xe = new XElement(name, XmlUtil.CreateAttribute(DisplayText.alr(14782553), DbColumnName), ColumnNameOrValue.Save(DisplayText.alr(14782636)));
            return xe;
        }

        /// <summary>
        /// Clone objects.
        /// </summary>
        /// <returns>Clone.</returns>
        public MatchingDbColumn Clone()
        {
            // The parameterless constructor's default text is replaced by a clone of this one, so
            // no TypifiedText is shared.
            return new MatchingDbColumn { DbColumnName = DbColumnName, ColumnNameOrValue = ColumnNameOrValue.Clone() };
        }
    }
}
