using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Writeable parameters. Used for parameter editing.
    /// </summary>
    public interface IWriteableParameter
    {
        /// <summary>
        /// Allows to unpack a parameter.
        /// </summary>
        /// <param name="value">Parameter value.</param>
        void Deconstruct(Cell value);

        /// <summary>
        /// Generic method to assign a text value to a parameter.
        /// </summary>
        /// <param name="text">Value text.</param>
        /// <returns>An error if the assignment fails.</returns>
        FSharpOption<Error> AssignText(string text);

        /// <summary>
        /// Returns an error when the cell cannot be assigned; none means success.
        /// </summary>
        FSharpOption<Error> AssignCell(Cell value);
    }
}
