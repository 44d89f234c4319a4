/*
 * Defines a one-input, one-output action that adds a column of generated GUIDs, one per row, and
 * has no settings to read, save or validate.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
  [HelpTopic("generateuids")]
  [ActionCategory("Transform", "Advanced")]
  [MiniHelp("Add a new column with generated global unique identifiers (GUIDs) for each row.")]
  [DisplayName("Generate unique identifiers")]
  public class GenerateUidsTransformation : ActionBase
  {
    public GenerateUidsTransformation()
      : base(1, 1)
    {
      IsEdited = true;
    }

    public override string Description =>
      "Add a new column with generated global unique identifiers (GUIDs)."
      + " One GUID per row.";

    public override void GenerateDocumentation(Step step, Appendices appendices)
    {
      step.Description.AddText("Add a new column with generated"
        + " global unique identifiers (GUIDs)."
        + " One GUID per row.");
    }

    public override void CollectColumnNames()
    {
      // Reports the single column the action adds, whose name comes from
      // ContractsUtil.RefUidColumnName.
      CollectColumnNames(ContractsUtil.RefUidColumnName);
    }
  }
}
