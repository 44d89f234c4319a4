using System;
using System.Linq;
using System.Text;

using Morph.CSContracts.Exceptions;

namespace Morph.CSContracts.AdvancedDataTypes
{
    /// <summary>
    /// Immutable column definition built from a type name, up to two property values and the NOT
    /// NULL / UNIQUE flags.
    /// </summary>
    public class ColumnDefinition : ColumnDefinitionBase
    {
        readonly string _dataTypeName;
        private readonly DataTypePropertyBase[] _propValues;
        private readonly bool _isNotNull;
        private readonly bool _isUnique;

        /// <param name="dataTypeName">
        /// Holds the datatype name, for example: 'int' or 'varchar'.
        /// </param>
        /// <param name="propValues">
        /// Contains the properties of the datatype, such as precision, scale, length, or visual width
        /// </param>
        /// <param name="isNotNull">
        /// Does the column have a NOT NULL constraint?
        /// </param>
        /// <param name="isUnique">
        /// Does the column have a UNIQUE constraint?
        /// </param>
        public ColumnDefinition(string dataTypeName, bool isNotNull, bool isUnique, DataTypePropertyBase[] propValues = null)
        {
            if (string.IsNullOrWhiteSpace(dataTypeName))
                throw new ArgumentException("Must not be null or whitespace", nameof(dataTypeName));
            // Null is replaced by an empty array, so ToString can always read Length.
            if (propValues == null)
                propValues = new DataTypePropertyBase[0];

            _dataTypeName = dataTypeName;
            _isNotNull = isNotNull;
            _isUnique = isUnique;
            _propValues = propValues;
        }

        #region Properties

        /// <summary>
        /// Holds the datatype name, for example: 'int' or 'varchar'.
        /// </summary>
        public string DataTypeName
        {
            get { return _dataTypeName; }
        }

        /// <summary>
        /// Enumerates the properties of the datatype, such as precision, scale, length, or visual width.
        /// </summary>
        public DataTypePropertyBase[] PropValues
        {
            get { return _propValues; }
        }

        /// <summary>
        /// Does the column have a NOT NULL constraint?
        /// </summary>
        public bool IsNotNull
        {
            get { return _isNotNull; }
        }

        /// <summary>
        /// Does the column have a UNIQUE constraint?
        /// </summary>
        public bool IsUnique
        {
            get { return _isUnique; }
        }

        #endregion

        public override string ToString()
        {
            var stb = new StringBuilder();

            stb.Append(DataTypeName);

            // Zero, one or two property values are allowed; any other count throws. Case order has
            // no effect in C#, so the case 0 after default is still matched. For example,
            // "decimal" with values 10 and 2 and NOT NULL gives "decimal(10, 2) NOT NULL".
            switch (PropValues.Length)
            {
                case 2:
                    stb.Append($"({PropValues.First()}, {PropValues.Last()})");
                    break;
                case 1:
                    stb.Append($"({PropValues.First()})");
                    break;
                default:
                    throw new SystemFailureException($"Unexpected number of property values: {PropValues.Length}.");
                case 0:
                    break;
            }

            if (IsNotNull)
                stb.Append(" NOT NULL");
            if (IsUnique)
                stb.Append(" UNIQUE");

            return stb.ToString();
        }
    }
}
