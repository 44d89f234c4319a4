/*
 * Raised for a rejected edit; the operation stack rethrows it as InvalidOperationException.
 */
using System;

namespace Morph.CSContracts.EditableDataset;

public class EditValidationException : Exception
{
    public EditValidationException(string message) : base(message)
    {
    }
}
