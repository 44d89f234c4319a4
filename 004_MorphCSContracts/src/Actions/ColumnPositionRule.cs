/*
 * Describes where one column should be placed: leftmost, rightmost or after a named column. It
 * also validates that placement, round-trips it through XML, reports the names it refers to and
 * builds documentation text. Every method reads or writes AfterColumnName only when Position is
 * AfterColumn. UseColumnName is fixed when the rule is built and decides whether ColumnName is
 * reported and required. No method here uses the Action reference.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    public class ColumnPositionRule : IXmlPersistable
    {                      
        private ColumnPosition position;                
                
        private ActionBase action;

        private bool useColumnName;

        /// <summary>
        /// Both names start empty rather than null.
        /// </summary>
        private string columnName = string.Empty;

        private string afterColumnName = string.Empty;

        public ColumnPositionRule()
            : this(true)
        {
        }

        /// <summary>
        /// UseColumnName can be set only here, through the private setter.
        /// </summary>
        public ColumnPositionRule(bool useColumnName)
        {
            this.SetUseColumnName(useColumnName);
        }

        /// <summary>
        /// AfterColumnName is stored only for AfterColumn; for other positions the argument is
        /// ignored and the field stays empty.
        /// </summary>
        public ColumnPositionRule(ColumnPosition position, string columnName, string afterColumnName)
        {
            this.Position = position;
            this.ColumnName = columnName;                        
            if (position == ColumnPosition.AfterColumn)
                this.AfterColumnName = afterColumnName;
        }

        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        public ColumnPosition Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        public string AfterColumnName
        {
            get { return this.afterColumnName; }
            set { this.afterColumnName = value; }
        }

        public ActionBase Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        public bool UseColumnName
        {
            get { return this.useColumnName; }
        }

        private void SetUseColumnName(bool value)
        {
            this.useColumnName = value;
        }

        /// <summary>
        /// Appends to the caller's list without removing duplicates, so a column can appear more
        /// than once.
        /// </summary>
        public void CollectColumnNames(List<string> refColumnNames)
        {
            if (this.UseColumnName)
                refColumnNames.Add(this.ColumnName);
            if (this.Position == ColumnPosition.AfterColumn)
                refColumnNames.Add(this.AfterColumnName);
        }

        // Methods
        public void ValidateProperties(ErrorCollection res)
        {                        
            if (this.UseColumnName)
                ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, dw.alr(14769715), false);
            if (this.Position == ColumnPosition.AfterColumn)
                ValidationUtil.ValidateRequiredStringProperty(res, this.AfterColumnName, dw.alr(14771772), false);            
          
        }                                

        // Other Methods        
        public void Read(XElement data)
        {
            // A missing position attribute falls back to Rightmost.
            this.ColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14763378), true, false);
            this.Position = XmlUtil.GetXAttributeEnumValue<ColumnPosition>(data, dw.alr(14768458), ColumnPosition.Rightmost);            
            if (this.Position == ColumnPosition.AfterColumn)
                this.AfterColumnName = XmlUtil.GetXAttributeValue(data, dw.alr(14771732), true, false);
        }

        public XElement Save(string name)
        {
            // The position is always written, AfterColumnName only for AfterColumn, and ColumnName
            // only when it is not empty.
            var res = new XElement(name, XmlUtil.CreateAttribute(dw.alr(14768458), this.Position));            
            if (this.Position == ColumnPosition.AfterColumn)
                res.Add(XmlUtil.CreateAttribute(dw.alr(14771732), this.AfterColumnName));         
            XmlUtil.AddStringAttributeIfNotEmpty(res, dw.alr(14763378), this.ColumnName, false);
            return res;
        }

        public ColumnPositionRule Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone refers to the same Action object.
            return (ColumnPositionRule)this.MemberwiseClone();
        }

        public string GenerateDocumentation(string prepend, string append)
        {
            // Produces prepend + position text + append; for AfterColumn the position text ends
            // with the formatted AfterColumnName.
            var strDox = prepend;            
            if (this.Position == ColumnPosition.Leftmost)
                strDox = strDox + dw.alr(14771818);
            else if (this.Position == ColumnPosition.Rightmost)
                strDox = strDox + dw.alr(14771833);
            else if (this.Position == ColumnPosition.AfterColumn)
                strDox = strDox + dw.alr(14771785) + ContractsUtil.ColumnName(this.AfterColumnName);           
            return strDox + append;
        }
    }
}
