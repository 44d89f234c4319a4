using Microsoft.FSharp.Core;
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

        public override ParameterBase Clone() => Clone<TextParameter>();

        public override FSharpResult<Cell, Error> Evaluate()
        {
            return FSharpResult<Cell, Error>.NewOk(Cell.New(Value));
        }
    }
}
