/*
 * Edits a command that adds a JSON node, binding its path, node name, node value, date flag and
 * parent-not-found option to dialog controls. RefreshView loads the command's values into the
 * controls, ApplyLink records each control value that differs from the command as a named change
 * with old and new values, and ClearView writes all control values back onto the command. The
 * private New* properties are the only bridge, reading the controls afresh on every access.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views {
  internal sealed partial class ModifyJsonAddNodeWindow : ModifyJsonControlBase {
    public ModifyJsonAddNodeWindow(ModifyJsonCommandAddNode command) : base(command) {
      InitializeComponent();
      jsonPathBox.SetPlaceholder(ResourceStrings.ResolveString(548555542));
      jsonPathBox.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548606067), new Func<string, string>(PickJsonPath));
      nodeNameBox.HideListOption();
      nodeValueBox.ListOptionText = ResourceStrings.ResolveString(548613916);

      // The combo's selected index is cast straight to this enum below, so its entries must keep
      // the enum's order.
      notFoundOptionCombo.SetEnumOptionsExcept<ModifyJsonNodeNotFoundOption>(null);
    }

    public ModifyJsonCommandAddNode GetCommand16() => (ModifyJsonCommandAddNode) GetCommand();

    public override void RefreshView() {
      // Only an escaped input-string node value is passed on for column lookup; any other type
      // passes an empty string instead.
      nodeValueBox.SetListValues(MetaDataset.GetKnownColumnNames(GetInputDataset(),
        GetCommand16().NodeValue.Type == TypifiedTextType.InputStringEscaped ? GetCommand16().NodeValue.Value : string.Empty));

      NewJsonPath = GetCommand16().JsonPath;
      NewNodeName = GetCommand16().NodeName.Clone();
      NewNodeValue = GetCommand16().NodeValue.Clone();
      NewInsertDates = GetCommand16().InsertDates;
      NewParentNodeNotFoundOption = GetCommand16().ParentNodeNotFoundOption;
    }

    /// <summary>
    /// Adds one entry per differing setting and none for equal ones; for example, a box holding "
    /// a.b " trims to "a.b", which matches a command path of "a.b", so no path entry is added.
    /// </summary>
    public override void ApplyLink(NamedItemCollection changes) {
      if (NewJsonPath != GetCommand16().JsonPath) {
        changes.AddItem(GetCommand16(), "JsonPath", GetCommand16().JsonPath, NewJsonPath);
      }

      if (!NewNodeName.Equals(GetCommand16().NodeName)) {
        changes.AddItem(GetCommand16(), "NodeName", GetCommand16().NodeName, NewNodeName);
      }

      if (!NewNodeValue.Equals(GetCommand16().NodeValue)) {
        changes.AddItem(GetCommand16(), "NodeValue", GetCommand16().NodeValue, NewNodeValue);
      }

      if (NewInsertDates != GetCommand16().InsertDates) {
        changes.AddItem(GetCommand16(), "InsertDates", GetCommand16().InsertDates, NewInsertDates);
      }

      if (NewParentNodeNotFoundOption != GetCommand16().ParentNodeNotFoundOption) {
        changes.AddItem(GetCommand16(), "ParentNodeNotFoundOption", GetCommand16().ParentNodeNotFoundOption, NewParentNodeNotFoundOption);
      }
    }

    /// <summary>
    /// Assigns every value unconditionally, whether or not it changed.
    /// </summary>
    public override void ClearView() {
      GetCommand16().JsonPath = NewJsonPath;
      GetCommand16().NodeName = NewNodeName;
      GetCommand16().NodeValue = NewNodeValue;
      GetCommand16().InsertDates = NewInsertDates;
      GetCommand16().ParentNodeNotFoundOption = NewParentNodeNotFoundOption;
    }

    public override void OnAttached() {
      // The path action is enabled only when GetColumnName returns a non-empty string.
      jsonPathBox.SetActionEnabled(!string.IsNullOrEmpty(GetColumnName()));
    }

    private string NewJsonPath {
      // Trimming keeps surrounding spaces out of the command and out of change detection.
      get { return jsonPathBox.Text.Trim(); }
      set { jsonPathBox.Text = value; }
    }

    private TypifiedText NewNodeName {
      get { return nodeNameBox.TypifiedText; }
      set { nodeNameBox.SetValueWithColumns(value, GetInputDataset()); }
    }

    private TypifiedText NewNodeValue {
      get { return nodeValueBox.TypifiedText; }
      set { nodeValueBox.SetValueWithColumns(value, GetInputDataset()); }
    }

    private bool NewInsertDates {
      get { return insertDatesToggle.IsChecked!.Value; }
      set { insertDatesToggle.IsChecked = value; }
    }

    private ModifyJsonNodeNotFoundOption NewParentNodeNotFoundOption {
      get { return (ModifyJsonNodeNotFoundOption) notFoundOptionCombo.SelectedIndex; }
      set { notFoundOptionCombo.SelectedIndex = (int) value; }
    }
  }
}
