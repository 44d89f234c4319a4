/*
 * Pairs a one-byte code with a description and keeps a shared table keyed by code. The static
 * constructor fills that table once, before first use, with seven fixed codes. ToString returns
 * the description.
 */
using System.Collections.Generic;

internal sealed class ErrorCodeEntry
{
    private byte code;

    private string description;

    /// <summary>
    /// This is a public, writable static field, so code elsewhere can add entries or replace the
    /// whole table.
    /// </summary>
    public static Dictionary<byte, ErrorCodeEntry> Entries;

    public ErrorCodeEntry(byte code, string description)
    {
        SetCode(code);
        SetDescription(description);
    }

    static ErrorCodeEntry()
    {
        Entries = new Dictionary<byte, ErrorCodeEntry>();
        Register(0, StringResolver.Lookup(-1523372294));
        Register(7, StringResolver.Lookup(-1523372305));
        Register(15, StringResolver.Lookup(-1523372319));
        Register(23, StringResolver.Lookup(-1523372333));
        Register(29, StringResolver.Lookup(-1523372345));
        Register(36, StringResolver.Lookup(-1523372360));
        Register(42, StringResolver.Lookup(-1523372372));
    }

    public byte GetCode()
    {
        return code;
    }

    public void SetCode(byte value)
    {
        code = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }

    public override string ToString()
    {
        return GetDescription();
    }

    /// <summary>
    /// Uses Dictionary.Add, so registering a code that already exists throws ArgumentException;
    /// inside the static constructor, that would make the type unusable.
    /// </summary>
    private static void Register(byte code, string description)
    {
        ErrorCodeEntry entry = new ErrorCodeEntry(code, description);
        ErrorCodeEntry.Entries.Add(code, entry);
    }
}
