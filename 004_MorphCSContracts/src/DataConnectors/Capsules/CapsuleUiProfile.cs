/*
 * Pairs a profile key with its form fields; any field makes it form-shaped, and lookup matches
 * names exactly and case-sensitively.
 */
namespace Morph.CSContracts.DataConnectors.Capsules;

using System;
using System.Collections.Generic;
using System.Linq;


public sealed record CapsuleUiProfile(
    string Key,
    IReadOnlyList<CapsuleFormField> FormFields)
{
    public bool IsFormShaped => FormFields.Count > 0;

    public CapsuleFormField? FindField(string fieldName)
        => FormFields.FirstOrDefault(f => string.Equals(f.Name, fieldName, StringComparison.Ordinal));
}
