/*
 * Describes one column of an advanced data table in one of two forms: a custom column whose whole
 * SQL type text is kept in Definition, or a standard column built from a data type name, its
 * property values and NOT NULL and UNIQUE flags. IsCustom decides which fields Read, Save,
 * IsMatchingDataType and GetSqlExpression use; the fields of the other form are left as they are.
 * The instance GetSqlExpression forwards to the static overload and wraps any failure with the
 * column name.
 */
using System;
using System.Linq;

using System.Xml.Linq;

using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using System.Text;

namespace Morph.CSContracts.AdvancedDataTypes
{
    /// <summary>
    /// Represents a single column definition in an AdvancedDataTable's ColumnCollection.
    /// 
    /// Provides methods for serializing/deserializing itself.
    /// </summary>
    public class AdvancedColumn : IXmlPersistable
    {
        /// <summary>
        /// The flags default to false, so a default-constructed column is a standard, nullable,
        /// non-unique column.
        /// </summary>
        bool _isNotNull;
        bool _isUnique;
        bool _isCustom;

        /// <summary>
        /// Strings start empty and PropertyValues starts as an empty collection, so a
        /// default-constructed column can be read into directly.
        /// </summary>
        string _name = string.Empty;
        string _dataTypeName = string.Empty;
        DataTypePropertyValueCollection _propertyValues = new DataTypePropertyValueCollection();
        string _definition = string.Empty;

        public AdvancedColumn()
        { }

        /// <summary>
        /// Stores the given property value collection itself as PropertyValues rather than a copy
        /// of it.
        /// </summary>
        public AdvancedColumn(string name, string dataTypeName, DataTypePropertyValueCollection propertyValues,
            bool isNotNull, bool isUnique)
        {
            Name = name;
            DataTypeName = dataTypeName;
            PropertyValues = propertyValues;
            IsNotNull = isNotNull;
            IsUnique = isUnique;
        }

        /// <summary>
        /// A custom column keeps DataTypeName empty and both constraint flags false; its Definition
        /// is the full type text.
        /// </summary>
        public AdvancedColumn(string name, string definition)
        {
            Name = name;
            IsCustom = true;
            Definition = definition;
        }

        /// <summary>
        /// Takes the type name and property values from the definition and forwards to the
        /// standard-column constructor.
        /// </summary>
        public AdvancedColumn(string name, DataTypeDefinition dataTypeDefinition, bool isNotNull, bool isUnique)
            : this(name, dataTypeDefinition.DataType.Name, dataTypeDefinition.PropertyValues, isNotNull, isUnique)
        { }

        #region Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string DataTypeName
        {
            get { return _dataTypeName; }
            set { _dataTypeName = value; }
        }

        public bool IsNotNull
        {
            get { return _isNotNull; }
            set { _isNotNull = value; }
        }

        public bool IsUnique
        {
            get { return _isUnique; }
            set { _isUnique = value; }
        }

        public DataTypePropertyValueCollection PropertyValues
        {
            get { return _propertyValues; }
            set { _propertyValues = value; }
        }

        /// <summary>
        /// Is this column a custom column (contains the custom type definition as a string) or is a standard datatype
        /// (members specified individually)?
        /// </summary>
        public bool IsCustom
        {
            get { return _isCustom; }
            set { _isCustom = value; }
        }

        /// <summary>
        /// Only used if IsCustom = true. Contains the custom type definition as a string.
        /// </summary>
        public string Definition
        {
            get { return _definition; }
            set { _definition = value; }
        }

        #endregion

        /// <summary>
        /// Custom columns never match; otherwise the name and property count must agree and each
        /// property must pair with a value of the corresponding kind, position by position, so a
        /// type with no properties matches on name alone.
        /// </summary>
        public bool IsMatchingDataType(DataType dataType)
        {
            if (IsCustom)
                return false;

            if (dataType.Name != DataTypeName || dataType.Props.Length != PropertyValues.Count)
                return false;

            for (var i = 0; i < dataType.Props.Length; i++)
            {
                var pt = dataType.Props[i];
                var pv = PropertyValues[i];

                switch (pt)
                {
                    // Cases are tested in order, so the flagged integer property is checked before
                    // the plain integer property.
                    case IntegerPropertyWithFlag _:
                        if (pv is IntegerPropertyWithFlagValue)
                            continue;
                        return false;

                    case IntegerProperty _:
                        if (pv is IntegerPropertyValue)
                            continue;
                        return false;
                }

                // Reached only when a property is of neither known kind; a recognized property
                // paired with the wrong value kind returns false instead.
                throw new SystemException("Unexpected property type: " + pt.GetType().Name + ".");
            }
            return true;
        }

        public string GetSqlExpression(ISqlDialect dialect)
        {
            // Any failure from the static overload is rethrown with the column name, keeping the
            // original exception as the inner exception.
            try
            {
                return GetSqlExpression(dialect, IsCustom, Definition, DataTypeName, PropertyValues, IsNotNull, IsUnique);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the SQL expression for the " + Name +
                    " column's data type.  Perhaps the data type does not translate into SQL correctly, or its properties are set"
                    + " incorrectly.", e);
            }
        }

        public void Read(XElement data)
        {
            // Name is read first; the Custom attribute then decides which attributes are read, and
            // the fields of the other form keep their current values.
            Name = XmlUtil.GetXAttributeValue(data, "Name", true, false);
            IsCustom = XmlUtil.GetXAttributeBoolValue(data, "Custom", false);

            if (IsCustom)
            {
                Definition = XmlUtil.GetXAttributeValue(data, "Definition", true, false);
            }
            else
            {
                DataTypeName = XmlUtil.GetXAttributeValue(data, "DatType", true, false);
                IsNotNull = XmlUtil.GetXAttributeBoolValue(data, "NN", false);
                IsUnique = XmlUtil.GetXAttributeBoolValue(data, "UQ", false);

                // A missing PropertyValues element leaves the existing collection untouched, which
                // matches Save omitting an empty collection.
                var subData = data.Element("PropertyValues");
                if (subData != null)
                    PropertyValues.Read(subData);
            }
        }

        /// <summary>
        /// Writes only the attributes of the active form; the names DatType, NN and UQ must stay
        /// identical to those Read expects.
        /// </summary>
        public XElement Save(string name)
        {
            var res = new XElement(name,
                XmlUtil.CreateAttribute("Name", Name),
                XmlUtil.CreateAttribute("Custom", IsCustom)
                );

            if (IsCustom)
            {
                res.Add(XmlUtil.CreateAttribute("Definition", Definition));
            }
            else
            {
                res.Add(
                    XmlUtil.CreateAttribute("DatType", DataTypeName),
                    XmlUtil.CreateAttribute("NN", IsNotNull),
                    XmlUtil.CreateAttribute("UQ", IsUnique)
                    );

                if (!CollectionUtil.IsListNullOrEmpty(PropertyValues))
                    res.Add(PropertyValues.Save("PropertyValues"));
            }

            return res;
        }

        /// <summary>
        /// Copies every field of both forms and gives the copy its own PropertyValues through
        /// Clone.
        /// </summary>
        public AdvancedColumn Clone()
        {
            return new AdvancedColumn()
            {
                Name = Name,
                IsCustom = IsCustom,
                Definition = Definition,
                DataTypeName = DataTypeName,
                IsNotNull = IsNotNull,
                IsUnique = IsUnique,
                PropertyValues = PropertyValues.Clone()
            };
        }

        /// <summary>
        /// A custom column returns its definition text verbatim; a standard column appends " NOT
        /// NULL" then " UNIQUE" to the type expression, so type text X with both flags yields "X
        /// NOT NULL UNIQUE".
        /// </summary>
        public static string GetSqlExpression(ISqlDialect dialect, bool isCustom, string definition, string dataTypeName,
            DataTypePropertyValueCollection propertyValues, bool isNotNull, bool isUnique)
        {
            if (isCustom)
            {
                return definition;
            }
            else
            {
                // The dialect is only required for standard columns; the custom branch returns
                // before this check.
                if (dialect == null)
                    throw new ArgumentNullException("dialect");

                var stb = new StringBuilder();
                stb.Append(DataTypeDefinition.Create(dialect, dataTypeName, propertyValues).GetSqlExpression());
                if (isNotNull)
                {
                    stb.Append(" NOT NULL");
                }
                if (isUnique)
                    stb.Append(" UNIQUE");

                return stb.ToString();
            }
        }

        /// <summary>
        /// For example, "int" becomes "&lt;unknown: int&gt;".
        /// </summary>
        public static string FormatAsUnknownDataType(string dataTypeName)
        {
            return "<unknown: " + dataTypeName + ">";
        }
    }
}
