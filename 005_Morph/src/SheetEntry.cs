/*
 * Holds a sheet's name, reference and visibility, and the constructor rejects a null name with
 * ArgumentNullException.
 */
using System;

internal sealed class SheetEntry
{
    public string Name;
    public NodeKind Reference;
    public bool IsVisible;

    public SheetEntry(string name, NodeKind reference, bool isVisible)
    {
        if (name == null)
        {
            throw new ArgumentNullException(StringResolver.Lookup(-1523495725));
        }
        Name = name;
        Reference = reference;
        IsVisible = isVisible;
    }
}
