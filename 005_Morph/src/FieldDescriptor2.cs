using System;
using Morph.CSContracts.Util;

internal sealed class FieldDescriptor2
{
    private readonly string _executablePath;
    private readonly int _pickTake;
    private readonly string _nameInUnity;

    public FieldDescriptor2(string executablePath, int pickTake, string nameInUnity)
    {
        StringUtil.EnsureNonEmptyStringArgument(executablePath, "executablePath");

        if (pickTake <= 0)
            throw new ArgumentException("Argument should be bigger than 0.");

        StringUtil.EnsureNonEmptyStringArgument(nameInUnity, "nameInUnity");

        this._executablePath = executablePath;
        this._pickTake = pickTake;
        this._nameInUnity = nameInUnity;
    }

    public string GetName()
    {
        return this._executablePath;
    }

    public int GetWidth()
    {
        return this._pickTake;
    }

    public string GetLabel()
    {
        return this._nameInUnity;
    }
}
