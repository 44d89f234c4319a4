/*
 * Bundles a workspace table, its workspace and an action display name, and formats them as
 * localized "table in workspace" text, optionally prefixed by the action name.
 */
using Morph.CSContracts.Localization;

namespace Morph.Workflow.Workspace.Connectors
{
  internal class ActionOverflowInputConnectorItem1
  {
    #region Constructors

    public ActionOverflowInputConnectorItem1(WorkspaceTableControl table1,
                                             WorkspaceControl workspace1,
                                             string actionDisplayName)
    {
      Table1 = table1;
      Workspace1 = workspace1;
      ActionDisplayName = actionDisplayName;
    }

    #endregion

    #region Properties

    public WorkspaceTableControl Table1
    {
      get;
      private set;
    }

    public WorkspaceControl Workspace1
    {
      get;
      private set;
    }

    public string ActionDisplayName
    {
      get;
      private set;
    } = string.Empty;

    #endregion

    #region Public methods

    /// <summary>
    /// Titles are read at call time, so the text follows later renames of the table or the
    /// workspace.
    /// </summary>
    public override string ToString()
    {
      return string.Format(Localizer.Localize("{0} in {1}"),
                           Table1.Title,
                           Workspace1.Title);
    }

    /// <summary>
    /// Same as ToString, but with ActionDisplayName as the first placeholder.
    /// </summary>
    public string ToStringWithActionDisplayName()
    {
      return string.Format(Localizer.Localize("{0} {1} in {2}"),
                           ActionDisplayName,
                           Table1.Title,
                           Workspace1.Title);
    }
    #endregion
  }
}
