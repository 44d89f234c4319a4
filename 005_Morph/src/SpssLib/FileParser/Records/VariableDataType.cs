/*
 * Variable data type codes: 0 is numeric, 1 is string and -1 is a string extension.
 */
using System;

namespace SpssLib.FileParser.Records
{
    public enum VariableDataType
    {
        Numeric = 0,
        String = 1,
        StringExtension = -1
    }
}
