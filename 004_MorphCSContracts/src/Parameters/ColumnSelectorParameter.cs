/*
 * A constant parameter that adds a column-selection mode and a text separator to the base value.
 * Read and Save pass both through XML as a "mode" attribute and a "separator" child element, each
 * after the base class has done its part. Equals and Clone extend the base versions with these two
 * fields, and Evaluate wraps the base Value in a cell.
 */
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Parameters
{
    public class ColumnSelectorParameter : ConstantParameter
    {
        private ColumnSelectorParameterMode _Mode;
        /// <summary>
        /// Starts as a live instance so that Read can fill it in place.
        /// </summary>
        private TextSeparator _Separator = new TextSeparator();

        public ColumnSelectorParameter()
        {
        }

        public ColumnSelectorParameterMode Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public TextSeparator Separator
        {
            get { return _Separator; }
            set { _Separator = value; }
        }

        public override string Description
        {
            get { return "column selector"; }
        }

        public override void Read(XElement data)
        {
            base.Read(data);
            // SingleColumnSelector is passed as the default for the "mode" attribute.
            Mode = data.GetXAttributeEnumValue("mode", ColumnSelectorParameterMode.SingleColumnSelector);
            Separator.Read(data.Element("separator"));
        }

        public override XElement Save(string name)
        {
            XElement xml = base.Save(name);

            xml.Add(new object[]
                    {
                        XmlUtil.CreateAttribute("mode", Mode),
                        Separator.Save("separator"),
                    });
            return xml;
        }

        public override bool Equals(ParameterBase other, bool compareResults)
        {
            if (!base.Equals(other, compareResults))
            {
                return false;
            }

            ColumnSelectorParameter otherColumnSelector = other as ColumnSelectorParameter;
            // The as-cast yields null for any other parameter type, so such a parameter counts as
            // unequal even when the base comparison passed.
            return otherColumnSelector != null && Mode == otherColumnSelector.Mode && Separator.Equals(otherColumnSelector.Separator);
        }

        public override ParameterBase Clone()
        {
            var result = base.Clone<ColumnSelectorParameter>();
            result.Mode = Mode;
            // The separator is cloned so that the copy and the original do not share one mutable
            // separator.
            result.Separator = Separator.Clone();
            return result;
        }

        public override FSharpResult<Cell, Error> Evaluate()
        {
            // Always returns Ok, and neither mode nor separator plays any part in the result.
            return FSharpResult<Cell, Error>.NewOk(Cell.New(Value));
        }
    }
}
