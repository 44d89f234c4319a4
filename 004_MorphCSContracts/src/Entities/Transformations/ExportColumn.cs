/*
 * Holds one export column as a name and a column type, and stores it as an XML element with one
 * attribute for each.
 */
using System;
using System.Xml.Linq;

using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations {
    public class ExportColumn : IXmlPersistable {

        #region Construction

        public ExportColumn() {
        }

        public ExportColumn(string name, ColumnType type) {
            Name = name;
            Type = type;
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public ColumnType Type { get; set; }

        #endregion

        #region IXmlPersistable Members

        public void Read(XElement data) {
            // The name attribute must be present; when it is missing, Attribute returns null and
            // reading Value throws. The type falls back to String.
            Name = data.Attribute(Constants.Name).Value;
            Type = XmlUtil.GetXAttributeEnumValue(data, Constants.ColumnType, FSContracts.ColumnType.String);
        }

        /// <summary>
        /// Left empty because a column refers to no other project objects.
        /// </summary>
        public void ReadReferences(XElement data, Project proj) {
        }

        public XElement Save(string name) {
            return new XElement(name,
                new XAttribute(Constants.Name, Name),
                new XAttribute(Constants.ColumnType, Type));
        }

        #endregion

        #region Methods

        public ExportColumn Clone() {
            // MemberwiseClone makes a shallow copy of Name and Type.
            return (ExportColumn)MemberwiseClone();
        }

        #endregion
    }
}
