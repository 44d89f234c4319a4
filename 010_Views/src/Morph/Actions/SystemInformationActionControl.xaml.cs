/*
 * Edits a SystemInformationAction: its items are loaded into ctlItems, changes are found by
 * comparing them with the control's current selection, and Apply writes that selection back.
 */
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;

namespace Morph.Actions;

internal partial class SystemInformationActionControl : ActionEditorBase
{
    public SystemInformationActionControl()
    {
        this.InitializeComponent();
    }

    public SystemInformationAction CastedAction => (SystemInformationAction)Action;

    /// <summary>The checked items.</summary>
    SystemInformationEnumCollection Items => ctlItems.LoadEnumCollection<SystemInformation, SystemInformationEnumCollection>();

    public override void ShowPropertiesOverride()
    {
        ctlItems.AddUnselectedEnumValues<SystemInformation, SystemInformationEnumCollection>(CastedAction.Items.Clone(), System.Array.Empty<SystemInformation>());
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        // SequenceEqual is order-sensitive, so the same items in another order still count as a
        // change.
        if (!CastedAction.Items.SequenceEqual(Items))
            propertyChanges.AddItem("Items", CastedAction.Items, Items);
    }

    public override void Apply()
    {
        // Items is rebuilt from ctlItems on every read.
        CastedAction.Items = this.Items;
    }
}
