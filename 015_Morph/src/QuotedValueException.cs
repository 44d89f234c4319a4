/*
 * Builds an exception message from a message and a quoted value, cutting values longer than 20
 * characters to their first 20 and using a looked-up placeholder when the value is null.
 */
using System;
using Morph.CSContracts.Util;

[Serializable]
internal sealed partial class QuotedValueException : Exception
{
    internal static string BuildTruncatedMessage(string value, string message)
    {
        string truncatedFormula;
        if (value == null)
        {
            truncatedFormula = StringLookup.LookupString(-1667698223);
        }
        else if (value.Length > 20)
        {
            truncatedFormula = StringUtil.InQuotes(value.Substring(0, 20));
        }
        else
        {
            truncatedFormula = StringUtil.InQuotes(value);
        }
        return StringLookup.LookupString(-1667698210) + message + StringLookup.LookupString(-1667698180) + truncatedFormula + StringLookup.LookupString(-1667698402);
    }
}
