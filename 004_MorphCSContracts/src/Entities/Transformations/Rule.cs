using System;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Implements a single row of condition evaluation used by the Rule transformation.
    /// </summary>
    public class Rule : IXmlPersistable
    {
        private string _if;
        private TypifiedExpression _then;

        /// <summary>
        /// Creates empty rule.
        /// </summary>
        public Rule()
        {
            // An empty condition fails the required-string check until it is filled in.
            If = string.Empty;
            Then = new TypifiedExpression(TypifiedExpressionType.Constant);
        }

        /// <summary>
        /// Returns the If expression.
        /// </summary>
        public string If
        {
            get
            {
                return _if;
            }
            set
            {
                _if = value;
            }
        }

        /// <summary>
        /// Return the Then expression.
        /// </summary>
        public TypifiedExpression Then
        {
            get
            {
                return _then;
            }
            set
            {
                _then = value;
            }
        }

        /// <summary>
        /// Checks if properties are valid.
        /// </summary>
        /// <param name="res">Error collection.</param>
        public void ValidateProperties(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, If, Captions.Condition, false);

            // The check is case-sensitive. It rejects only a constant result that repeats the
            // condition text exactly, and an expression result is allowed to match the condition.
            if (string.Compare(If, Then.Value, false) == 0 && Then.Type == TypifiedExpressionType.Constant)
            {
                res.Add(Captions.AConditionCanNotAlsoBeAValue);
            }
        }

        /// <summary>
        /// Read XML data into the object.
        /// </summary>
        /// <param name="data">XML data.</param>
        public void Read(XElement data)
        {
            // The true argument appears to make the attribute required. Then is read into the
            // existing instance, so it must not be null.
            this.If = data.GetXAttributeValue(XmlTags.If, true);
            Then.Read(data.Element(XmlTags.ThenTag));
        }

        /// <summary>
        /// Reads references into the object from an XML element.
        /// </summary>
        /// <param name="data">XML data.</param>
        /// <param name="proj">The project associated with this entity.</param>
        public void ReadReferences(XElement data, Project proj)
        {
            // do nothing
        }

        /// <summary>
        /// Creates an XML element from all the object data.
        /// </summary>
        /// <param name="name">Name of the new object.</param>
        /// <returns>A new XML element.</returns>
        public XElement Save(string name)
        {
            // The condition is saved as an attribute and the result as a child element. Read
            // expects this same shape.
            return new XElement(name, new XAttribute(XmlTags.If, this.If), Then.Save(XmlTags.ThenTag));
        }

        /// <summary>
        /// Creates a copy of a rule.
        /// </summary>
        /// <returns>New instance of rule with same content.</returns>
        public Rule Clone()
        {
            return new Rule { If = this.If, Then = this.Then.Clone() };
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return Captions.RuleIf + this.If + Captions.RuleThen + Then.Value;
        }
    }
}
