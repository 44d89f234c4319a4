/*
 * Edits the JSON path and the not-found option of a ModifyJsonCommandDeleteNode through a text box
 * and a combo box. RefreshView copies the command's values into the controls. ApplyLink records
 * into the change collection each value where the controls and the command differ. ClearView
 * writes the control values back onto the command. The command is held by the base class and
 * recovered by a cast in GetCommand3.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Interaction logic for DeleteNodePropertiesControl.xaml
  /// </summary>
  internal sealed partial class DeleteNodePropertiesControl
  {
    public DeleteNodePropertiesControl(ModifyJsonCommandDeleteNode pModifyJsonCommandDeleteNode) : base(pModifyJsonCommandDeleteNode)
    {
      InitializeComponent();

      // Fills the option box from the not-found enum, with null passed as the exclusion argument;
      // the index casts below rely on the item order matching the enum values.
      notFoundOptionBox.SetEnumOptionsExcept<ModifyJsonNodeNotFoundOption>(null);

      jsonPathBox.ConfigureSyncAction(ImageLoader.GetImage(StringTable.ResolveString(548606018)), StringTable.ResolveString(548606067), PickJsonPath);
    }
    
    public ModifyJsonCommandDeleteNode GetCommand3()
    {
      return (ModifyJsonCommandDeleteNode)GetCommand();
    }

    public override void RefreshView()
    {
      SetJsonPath(GetCommand3().JsonPath);
      SetNodeNotFoundOption(GetCommand3().NodeNotFoundOption);
    }

    public override void ApplyLink(NamedItemCollection pPropertyChanges)
    {
      if (GetJsonPath() != GetCommand3().JsonPath)
        pPropertyChanges.AddItem(GetCommand3(), StringTable.ResolveString(548605982), GetCommand3().JsonPath, GetJsonPath());

      if (GetNodeNotFoundOption() != GetCommand3().NodeNotFoundOption)
        pPropertyChanges.AddItem(GetCommand3(), StringTable.ResolveString(548555441), GetCommand3().NodeNotFoundOption, GetNodeNotFoundOption());
    }

    public override void ClearView()
    {
      GetCommand3().JsonPath = GetJsonPath();
      GetCommand3().NodeNotFoundOption = GetNodeNotFoundOption();
    }

    public override void OnAttached()
    {
      // The path picker action is enabled only when GetColumnName returns a non-empty name.
      jsonPathBox.SetActionEnabled(!string.IsNullOrEmpty(GetColumnName()));
    }

    private string GetJsonPath()
    {
      // Leading and trailing whitespace is dropped, so it is never stored and takes no part in the
      // change comparison in ApplyLink.
      return jsonPathBox.Text.Trim();
    }

    private void SetJsonPath(string pPath)
    {
      jsonPathBox.Text = pPath;
    }

    private ModifyJsonNodeNotFoundOption GetNodeNotFoundOption()
    {
      // A plain cast, so an empty selection (-1) becomes an enum value with no name.
      return (ModifyJsonNodeNotFoundOption)notFoundOptionBox.SelectedIndex;
    }

    private void SetNodeNotFoundOption(ModifyJsonNodeNotFoundOption pNodeNotFoundOption)
    {
      notFoundOptionBox.SelectedIndex = (int)pNodeNotFoundOption;
    }
  }
}
