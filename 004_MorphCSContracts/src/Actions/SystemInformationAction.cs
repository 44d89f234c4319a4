using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Obtain system information such as current Windows account or free RAM.
/// </summary>
[DisplayName("System information")]
[HelpTopic("systeminformation")]
[MiniHelp("Obtain system information such as current Windows account or free RAM.")]
[ActionCategory("Create", new[] { "Generate" })]
[ActionCapability(ActionCapability.ObtainSystemInformation)]
public class SystemInformationAction : ActionBase
{
    // Each item adds one column, whose name comes from GetColumnName.
    SystemInformationEnumCollection _items = new SystemInformationEnumCollection();

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemInformationAction"/> class.
    /// </summary>
    public SystemInformationAction()
        : base(
            1,
            1
        ) { }

    /// <summary>
    /// Gets or sets the items.
    /// </summary>
    /// <value>The items.</value>
    public SystemInformationEnumCollection Items { get => _items; set => _items = value; }

    /// <summary>
    /// Gets the description of the current instance of the action.
    /// </summary>
    /// <value>The description.</value>
    public override string? Description => "Add columns with information about the system.";

    /// <summary>
    /// Collect names of all columns, which are referenced in the action.
    /// New name is considered as referenced.
    /// </summary>
    public override void CollectColumnNames()
    {
        // A null or empty list references no columns.
        if (!Items.IsListNullOrEmpty())
        {
            CollectColumnNames(
                Items.Select(
                    GetColumnName
                )
            );
        }
    }

    /// <summary>
    /// Reads the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    public override void ReadOverride(XElement data)
    {
        // The items element is expected to be present. Save always writes it.
        Items.Read(data.Element(XmlContracts.Element_Items)!);
    }

    /// <summary>
    /// Saves as XML element using the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Resulting Xml element.</returns>
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);

        data.Add(Items.Save(XmlContracts.Element_Items));

        return data;
    }

    /// <summary>
    /// Creates a deep copy of the action.
    /// </summary>
    /// <returns>ActionBase.</returns>
    public override ActionBase Clone()
    {
        var res = base.Clone<SystemInformationAction>();

        // Items is cloned so that the copy's list can change without affecting the original.
        res.Items = Items.Clone();

        return res;
    }

    /// <summary>
    /// Generates the documentation.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="appendices">The appendices.</param>
    /// <param name="sharedDataConnectors">The shared data connectors.</param>
    public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
    {
        step.AddParagraph("Add columns with information about the system:");
        // Columns are listed in the same order as the items.
        step.Items.Add(new Documentation.List(ListType.Unordered, Items.Select(GetColumnName)));
    }

    /// <summary>
    /// Gets the name of the column.
    /// </summary>
    /// <param name="item">System information enum item.</param>
    /// <returns>Column name.</returns>
    public static string GetColumnName(SystemInformation item)
    {
        switch (item)
        {
            case SystemInformation.WindowsAccount:
                return ActionContracts.SystemInformationWindowsAccountColumn;
            case SystemInformation.WindowsIdentity:
                return ActionContracts.SystemInformationWindowsIdentityColumn;
            case SystemInformation.FreeRam:
                return ActionContracts.SystemInformationFreeRamColumn;
            case SystemInformation.MachineName:
                return ActionContracts.SystemInformationMachineNameColumn;
            case SystemInformation.UtcOffset:
                return ActionContracts.SystemInformationUtcOffsetColumn;
            case SystemInformation.TemporaryDirectory:
                return ActionContracts.SystemInformationTemporaryDirectoryColumn;
        }

        // Any item not listed above maps to an empty column name, both in column collection and in
        // documentation.
        return string.Empty;
    }
}

/// <summary>
/// List of items from SystemInformation enumeration.
/// </summary>
/// <seealso cref="EnumCollection{SystemInformation}" />
public class SystemInformationEnumCollection : EnumCollection<SystemInformation>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemInformationEnumCollection"/> class.
    /// </summary>
    public SystemInformationEnumCollection() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemInformationEnumCollection"/> class.
    /// </summary>
    /// <param name="items">The items.</param>
    public SystemInformationEnumCollection(IEnumerable<SystemInformation> items)
    {
        AddRange(items);
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>System informations collection.</returns>
    public SystemInformationEnumCollection Clone()
    {
        // The new collection holds the same items. They are enum values, so it shares nothing
        // mutable with this one.
        return new SystemInformationEnumCollection(this);
    }
}
