/*
 * Holds one source table, its workspace and an action display name as an entry of an overflow
 * input connector, and formats localized labels for it: ToString names only the table and
 * workspace, while the second method puts the action name in front.
 */
using Morph.Controls.Workspace;
using Morph.CSContracts.Localization;

namespace Morph.Connectors
{
  internal class ActionOverflowInputConnectorItem1
  {
    public ActionOverflowInputConnectorItem1(WorkspaceTableControl table1, WorkspaceControl workspace1, string actionDisplayName)
    {
      this.Table1 = table1;
      this.Workspace1 = workspace1;
      this.ActionDisplayName = actionDisplayName;
    }

    public WorkspaceTableControl Table1 { get; private set; }

    public WorkspaceControl Workspace1 { get; private set; }

    public string ActionDisplayName { get; private set; } = string.Empty;

    public override string ToString()
    {
      return string.Format(Localizer.Localize("{0} in {1}"), this.Table1.Title, this.Workspace1.Title);
    }

    public string ToStringWithActionDisplayName()
    {
      return string.Format(Localizer.Localize("{0} in {1} in {2}"), this.ActionDisplayName, this.Table1.Title, this.Workspace1.Title);
    }
  }
}
