using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Error = Morph.CSContracts.Errors.Error;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// A parameter holding text or a number, as the user typed it; Evaluate reads the value as a cell.
    /// </summary>
    public class TextParameter : ConstantParameter
    {
        public TextParameter()
        {
        }

        public TextParameter(string name) : base(name)
        {
        }

        public TextParameter(string name, string value) : base(name, value)
        {
        }

        public override string Description => "Text or number";

        public override string NewParameterName => "Parameter";

        /// <summary>
        /// Whether the text is edited on more than one line (kept with the parameter).
        /// </summary>
        public bool MultiLine { get; set; }

        public override ParameterBase Clone()
        {
            var parameter = Clone<TextParameter>();
            parameter.MultiLine = MultiLine;
            return parameter;
        }

        public override bool Equals(ParameterBase other, bool compareResults)
        {
            return base.Equals(other, compareResults) && ((TextParameter)other).MultiLine == MultiLine;
        }

        public override void Read(XElement data)
        {
            base.Read(data);
            MultiLine = XmlUtil.GetXAttributeBoolValue(data, "MultiLine", false);
        }

        public override XElement Save(string name)
        {
            XElement info = base.Save(name);
            if (MultiLine)
            {
                info.Add(XmlUtil.CreateAttribute("MultiLine", MultiLine));
            }

            return info;
        }

        public override FSharpResult<Cell, Error> Evaluate()
        {
            return FSharpResult<Cell, Error>.NewOk(Cell.New(Value));
        }
    }
}
