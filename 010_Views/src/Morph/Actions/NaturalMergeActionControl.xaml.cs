using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Actions;

///<summary>
///UserControl for showing the properties of a NaturalMergeAction
///</summary>
internal partial class NaturalMergeActionControl : ActionEditorBase
{
    #region Construction

    /// <summary>
    /// Constructor
    /// </summary>
    public NaturalMergeActionControl()
    {
        InitializeComponent();

        // The buttons must be added in the order of NaturalMergeMode values. The mode property
        // casts SelectedIndex straight to and from the enum.
        tsNaturalMergeMode.AddImageButton("Update additive", ResourceLoader.GetImage("NaturalMergeAdditive"),
            65, 60, null, null, true, Orientation.Vertical, null);

        tsNaturalMergeMode.AddImageButton("Update Inner Join", ResourceLoader.GetImage("NaturalMergeInnerJoin"),
            65, 60, null, null, true, Orientation.Vertical, null);

        tsNaturalMergeMode.AddImageButton("Update Outer Join", ResourceLoader.GetImage("NaturalMergeOuterJoin"),
            65, 60, null, null, true, Orientation.Vertical, null);

        tsNaturalMergeMode.AddImageButton("Metadata only", ResourceLoader.GetImage("NaturalMergeMetadataOnly"),
            65, 60, null, null, true, Orientation.Vertical, null);
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Returns the action as casted NaturalMergeAction
    /// </summary>
    public NaturalMergeAction CastedAction => (NaturalMergeAction)Action;

    /// <summary>
    /// Shows the properties of the action so that they can be edited.
    /// </summary>
    public override void ShowPropertiesOverride()
    {
        // The warning text is filled in every time, but it is only shown when the module has
        // exactly one table. With zero tables it stays hidden.
        lblPrevalidation.Text = string.Format(Localize("*{0} requires more than one table"),
            GetModule().TypeName);

        WpfUtil.SetVisibility(GetModule().Tables.Count == 1, lblPrevalidation);

        // A stored table name with no resolved OtherTable means the table is looked up by name.
        // Otherwise the selection is made by table reference.
        if (!string.IsNullOrEmpty(CastedAction.TableName)
            && CastedAction.OtherTable == null)
        {
            cboOtherTable.LoadTables(GetModule().Tables, CastedAction.TableName,
                CastedAction.Table, true, null);
        }
        else
        {
            cboOtherTable.LoadTables(GetModule().Tables, CastedAction.OtherTable,
                CastedAction.Table, null);
        }

        // Changing the selected index fires SelectedIndexChanged. That updates the description and
        // resizes the container.
        NaturalMergeMode = CastedAction.NaturalMergeMode;
    }

    /// <summary>
    /// Sets the focus on the control that first allows entry of a value.
    /// </summary>
    public override void SetInitialFocus()
    {
        cboOtherTable.FocusDropDown();
    }

    /// <summary>
    /// Checks which properties have changed and adds the changes to the given propertyChanges instance
    /// Only changed properties are added to the changes.
    /// </summary>
    /// <param name="propertyChanges">The instance that keeps track of the property changes</param>
    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        if (OtherTable != CastedAction.OtherTable)
        {
            // TableName is recorded only when a table is selected. Clearing the selection records
            // only the OtherTable change.
            propertyChanges.AddItem(nameof(CastedAction.OtherTable), CastedAction.OtherTable, OtherTable);

            if (OtherTable != null)
                propertyChanges.AddItem(nameof(CastedAction.TableName), CastedAction.TableName, OtherTable.Name);
        }

        // Modes are compared as enum values, which are the selected button indexes.
        if (NaturalMergeMode != CastedAction.NaturalMergeMode)
            propertyChanges.AddItem(nameof(CastedAction.NaturalMergeMode), CastedAction.NaturalMergeMode,
                NaturalMergeMode);
    }

    /// <summary>
    /// Applies the changes on the action that the user has applied for the action properties
    /// in this control.
    /// </summary>
    public override void Apply()
    {
        CastedAction.OtherTable = OtherTable;
        CastedAction.NaturalMergeMode = NaturalMergeMode;
    }

    #endregion

    #region Private methods

    private void ShowMergeModeDescription()
    {
        // A description can have a different length for each mode, so the container is resized to
        // fit it.
        tbNaturalMergeModeDescription.Text = EnumUtil.GetEnumDescription(NaturalMergeMode);
        Container.Resize();
    }
    #endregion

    #region Properties

    private Table? OtherTable => cboOtherTable.GetSelectedTable();

    private NaturalMergeMode NaturalMergeMode
    {
        // Index 0 is "Update additive", 1 "Update Inner Join", 2 "Update Outer Join", 3 "Metadata
        // only", as added in the constructor.
        get => (NaturalMergeMode)tsNaturalMergeMode.SelectedIndex;
        set => tsNaturalMergeMode.SelectedIndex = (int)value;
    }

    private void tsNaturalMergeMode_SelectedIndexChanged(object sender, EventArgs e)
    {
        ShowMergeModeDescription();
    }
    #endregion
}
