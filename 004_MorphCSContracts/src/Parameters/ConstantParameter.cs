using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Base for parameters holding a fixed value rather than a calculated one, so IsCalculated is
    /// always false here.
    /// </summary>
    public abstract class ConstantParameter : ParameterBase, IWriteableParameter, IParameterCanBeEvaluated
    {
        public abstract FSharpResult<Cell, Error> Evaluate();
        protected ConstantParameter() { }
        protected ConstantParameter(string name) : base(name) { }
        protected ConstantParameter(string name, string value) : base(name, value) { }
        public override bool IsCalculated => false;

        /// <summary>
        /// Assign using a Cell.
        /// </summary>
        /// <param name="value"></param>
        public virtual FSharpOption<Error> AssignCell(Cell value)
        {
            // An error cell is rejected and the current result stays unchanged; the caller gets
            // the error back as Some.
            if (value is Cell.Error errorCell)
            {
                return FSharpOption<Error>.Some(new Error($@"Cannot set parameter {Name} value = {errorCell.Item}."));
            }
            ResultOverride = value; // Bypassing Result -> Value. Assigning directly
            return FSharpOption<Error>.None;
        }

        /// <summary>
        /// Assign using text.
        /// </summary>
        /// <param name="text"></param>
        public virtual FSharpOption<Error> AssignText(string text)
        {
            // Goes through the virtual AssignCell so an override's checks also apply to text
            // input.
            return AssignCell(Cell.New(text));
        }

        /// <summary>
        /// Deconstruct Cell into Text.
        /// </summary>
        /// <param name="value"></param>
        public virtual void Deconstruct(Cell value)
        {
            Value = value.Content; // Bypassing overhead of checking in F# functions ParameterResult property. 
        }
    }
}
