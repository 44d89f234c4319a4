using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Parameter of type file path.
    /// </summary>
    public class FilePathParameter : ConstantParameter
    {
        /// <summary>
        /// Empty constructor needed for XML deserialization. 
        /// Not to be used otherwise.
        /// </summary>
        public FilePathParameter() { }

        /// <summary>
        /// Only initialize name.
        /// Value initialized to string.empty via ctor.
        /// </summary>
        /// <param name="name"></param>
        public FilePathParameter(string name) : base(name)
        { }

        /// <summary>
        /// Initialize name and values.
        /// Calls the base class constructor.
        /// </summary>
        /// <param name="value"></param>
        public FilePathParameter(string name, string value) : base(name, value) { }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description => "File path";

        /// <summary>
        /// Default name of parameters of this type.
        /// </summary>
        public override string NewParameterName => "File path";

        public override ParameterBase Clone()
        {
            return Clone<FilePathParameter>();
        }

        /// <summary>
        /// The path is returned as raw text with no existence or format check, so this never fails;
        /// an empty Value gives an empty text cell.
        /// </summary>
        public override FSharpResult<Cell, Error> Evaluate()
        {
            return FSharpResult<Cell, Error>.NewOk(Cell.NewText(Value));
        }
    }
}
