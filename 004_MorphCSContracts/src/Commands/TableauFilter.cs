/*
 * Represents one Tableau view filter: a name, a type hint and a value held as a TypifiedText that
 * starts Text-typed. Validation, parameter collection and column collection are handed to the
 * value, with a required-name check added. Read and Save use matching attribute and element names.
 * DisplayName builds a readable "name with value X" text that replaces a blank side with "empty
 * string".
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    public class TableauFilter : IXmlPersistable
    {
        #region Private Properties

        private string name = string.Empty;
        /// <summary>
        /// The parameterless constructor leaves this at the enum's default value, while Read falls
        /// back to TextOrNumber.
        /// </summary>
        private TableauFilterTypeHint typeHint;
        /// <summary>
        /// Starts Text-typed, so a new filter holds a literal value until it is read or set.
        /// </summary>
        private TypifiedText value = new TypifiedText(TypifiedTextType.Text);

        #endregion

        #region Constructor

        public TableauFilter()
        {
        }

        public TableauFilter(TableauFilterTypeHint typeHint)
            : this()
        {
            this.TypeHint = typeHint;
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public TableauFilterTypeHint TypeHint
        {
            get { return this.typeHint; }
            set { this.typeHint = value; }
        }

        public TypifiedText Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        #endregion

        #region Method

        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, Name, Resource.Name, false);
            // The metadata is passed on so column-based values can be checked against the input's
            // columns.
            Value.ValidateProperties(res, Resource.Value, true, parameters, metaDataset);
        }

        public void CollectParameterNames(List<string> refParameterNames)
        {
            Value.CollectParameterNames(refParameterNames);
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            Value.CollectColumnNames(refColumnNames);
        }

        public virtual void Read(XElement data)
        {
            Name = data.GetXAttributeValue(Resource.Name, true);
            // A missing attribute gives TextOrNumber.
            TypeHint = data.GetXAttributeEnumValue(Resource.TypeHint, TableauFilterTypeHint.TextOrNumber);
            Value.Read(data.Element(Resource.Value));
        }

        /// <summary>
        /// Read and Save are virtual, so a subclass can add attributes while keeping the same
        /// element layout.
        /// </summary>
        public virtual XElement Save(string name)
        {
            return new XElement(name,
                    XmlUtil.CreateAttribute(Resource.Name, Name),
                    XmlUtil.CreateAttribute(Resource.TypeHint, this.TypeHint),
                    Value.Save(Resource.Value));
        }

        /// <summary>
        /// Returns a plain TableauFilter with a cloned value, so subclass state is not carried
        /// over.
        /// </summary>
        public TableauFilter Clone()
        {
            return new TableauFilter()
            {
                Name = Name,
                TypeHint = this.TypeHint,
                Value = Value.Clone()
            };
        }

        public string DisplayName
        {
            get
            {
                // If either Name or Value is null, the display text is empty instead of throwing.
                if (this.Name != null && this.Value != null)
                {
                    string leftOperand = this.Name;
                    // List elements are quoted and joined with "; ".
                    string rightOperand = this.Value.ToString("Quote list elements", "; ", false, string.Empty);

                    // A filter with neither a name nor a value displays as empty.
                    if (string.IsNullOrEmpty(leftOperand) && string.IsNullOrEmpty(rightOperand))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // The two-empty case has already returned, so at most one side is
                        // replaced. Name "Region" with an empty value gives "Region with value
                        // empty string".
                        if (string.IsNullOrEmpty(leftOperand))
                        {
                            leftOperand = "empty string";
                        }
                        else if (string.IsNullOrEmpty(rightOperand))
                        {
                            rightOperand = "empty string";
                        }

                        return leftOperand + " with value " + rightOperand;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// ToString returns DisplayName, so lists and bindings show the same text.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }
        #endregion
    }
}
