using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Indicates that a parameter can be evaluated.
    /// </summary>
    public interface IParameterCanBeEvaluated
    {
        /// <summary>
        /// Returns either the evaluated cell or an error.
        /// </summary>
        FSharpResult<Cell, Error> Evaluate();
    }
}
