/*
 * Adds a constructor that names the field found at the given dataset offset.
 */
using System;
using Morph.FSContracts;

internal sealed partial class FieldNameException : Exception
{
    public FieldNameException(Dataset dsInput, int offset, int skipCount)
        : this(dsInput.Fields[offset].Name, skipCount)
    {
    }
}
