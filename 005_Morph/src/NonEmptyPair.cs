/*
 * Pairs two strings, checking both with StringUtil.EnsureNonEmptyStringArgument before either
 * field is assigned.
 */
using Morph.CSContracts.Util;


internal struct NonEmptyPair
{
    public string Key;
    public string Value;

    public NonEmptyPair(string key, string value)
    {
        StringUtil.EnsureNonEmptyStringArgument(key, "namedRangeName");
        StringUtil.EnsureNonEmptyStringArgument(value, "predefinedNamedRangeName");
        Key = key;
        Value = value;
    }
}
