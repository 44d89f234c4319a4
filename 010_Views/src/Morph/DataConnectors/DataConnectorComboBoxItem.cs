using System;
using Morph.CSContracts.Localization;

namespace Morph.DataConnectors;

/// <summary>
/// A data connector as a connector combo box or list offers it: its name and whether it is a shared
/// connector of the repository or one of the project. Two items are equal when both agree.
/// </summary>
internal sealed class DataConnectorComboBoxItem : IEquatable<DataConnectorComboBoxItem>
{
    public DataConnectorComboBoxItem(string name, bool isShared)
    {
        Name = name;
        IsShared = isShared;
    }

    public string Name { get; }

    public bool IsShared { get; }

    /// <summary>
    /// Where the connector stands: the shared repository or the project.
    /// </summary>
    public string Location => IsShared ? Localizer.Localize("Shared") : Localizer.Localize("Project");

    public bool Equals(DataConnectorComboBoxItem other)
    {
        return other != null && other.IsShared == IsShared && string.Equals(other.Name, Name, StringComparison.Ordinal);
    }

    public override bool Equals(object obj) => Equals(obj as DataConnectorComboBoxItem);

    public override int GetHashCode() => HashCode.Combine(Name, IsShared);

    public override string ToString() => Name;
}
