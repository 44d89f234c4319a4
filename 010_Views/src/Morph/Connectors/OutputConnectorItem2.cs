/*
 * One target of an output connector: an object control on another workspace and, optionally, the
 * action button there through which the data enters. ToString builds a localized label naming the
 * object and workspace, and with a button it prefixes the action's display name, whose action is
 * read from the button's Tag.
 */
using Morph.Controls.Workspace;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;

namespace Morph.Connectors
{
  internal class OutputConnectorItem2
  {
    public OutputConnectorItem2(WorkspaceObjectControl table2, WorkspaceControl workspace2, ActionButton2 actionButton = null)
    {
      this.Object2 = table2;
      this.Workspace2 = workspace2;
      this.ActionButton = actionButton;
    }

    public WorkspaceObjectControl Object2 { get; private set; }

    public WorkspaceControl Workspace2 { get; private set; }

    public ActionButton2 ActionButton { get; private set; }

    public override string ToString()
    {
      var objName = string.Format(Localizer.Localize("{0} in {1}"), this.Object2.Title, this.Workspace2.Title);

      // Mod action display name
      if (this.ActionButton != null)
      {
        objName = string.Format(Localizer.Localize("{0} into {1}"), ((ActionBase)this.ActionButton.Tag).DisplayName, objName);
      }

      return objName;
    }
  }
}
