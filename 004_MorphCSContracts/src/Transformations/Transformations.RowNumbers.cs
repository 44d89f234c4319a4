/*
 * Adds a RowNumber column that numbers rows from 1, and supplies this step's fixed description,
 * documentation text and output column name.
 */
namespace Morph.CSContracts.Transformations
{
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;

    [DisplayName("Enumerate rows")]
    [HelpTopic("enumerate")]
    [MiniHelp("Add a new column with row numbers starting from 1.")]
    [ActionCategory("Transform", "Basic")]
    public class RowNumbersTransformation : ActionBase
    {
        public RowNumbersTransformation()
            : base(1, 1)
        {
            // A new instance starts with IsEdited set; the class has no settable properties of its
            // own.
            this.IsEdited = true;
        }

        public override string Description
        {
            get { return "Add column with row numbers beginning with 1"; }
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText(
                "A new column with row numbers beginning with 1 is added to the dataset.",
                null);
        }

        public override void CollectColumnNames()
        {
            // The output column name is fixed rather than chosen by the user.
            CollectColumnNames("RowNumber");    // system field name
        }
    }
}
