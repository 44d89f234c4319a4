/*
 * Holds the general column checks of a verify action as seven condition objects owned by this
 * instance. Every method visits them in the same order for name collection, validation, XML
 * storage, documentation and cloning. TableNotEmpty differs from the rest in three ways: it gets
 * its own in-use, not-in-use and description text keys, it is documented with a single label
 * instead of a label list, and it is read only when its element is present. Five conditions share
 * the label "The_column", and HasNonEmptyValues uses "The_column_has".
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions.Verify;

/// <summary>
/// Menu: General
/// </summary>
[ActionCapability(ActionCapability.VerifyData)]
[HelpTopic("verify-general")]
public class GeneralVerification : VerificationBase
{
    VerificationCondition noDuplicates;
    VerificationCondition hasNonEmptyValues;
    VerificationCondition noEmptyValues;
    VerificationCondition noErrors;
    /// <summary>
    /// The only condition typed as VerificationConditionText; four of the others are plain
    /// VerificationCondition.
    /// </summary>
    VerificationConditionText matchesRegEx;
    VerificationConditionColumnValues valuesFromColumn;
    VerificationCondition tableNotEmpty;

    public GeneralVerification(VerifyAction action) : base(action)
    {
        NoDuplicates = new VerificationCondition(this, "The_column");
        HasNonEmptyValues = new VerificationCondition(this, "The_column_has");
        NoEmptyValues = new VerificationCondition(this, "The_column");
        NoErrors = new VerificationCondition(this, "The_column");
        MatchesRegEx = new VerificationConditionText(this, "The_column");
        ValuesFromColumn = new VerificationConditionColumnValues(this, "The_column");
        // The object initializer sets text keys for the in-use and not-in-use states and a default
        // description; no other condition here gets these.
        TableNotEmpty = new VerificationCondition(this, "TableNotEmpty")
        {
            IsUsedText = "must_not_be_empty",
            IsUnusedText = "may_be_empty",
            DefaultDescription = "the_table_to_be_verified"
        };
    }

    #region Settings

    public VerificationCondition NoDuplicates { get => noDuplicates; set => noDuplicates = value; }
    public VerificationCondition HasNonEmptyValues { get => hasNonEmptyValues; set => hasNonEmptyValues = value; }
    public VerificationCondition NoEmptyValues { get => noEmptyValues; set => noEmptyValues = value; }
    public VerificationCondition NoErrors { get => noErrors; set => noErrors = value; }
    public VerificationConditionText MatchesRegEx { get => matchesRegEx; set => matchesRegEx = value; }
    public VerificationConditionColumnValues ValuesFromColumn { get => valuesFromColumn; set => valuesFromColumn = value; }
    public VerificationCondition TableNotEmpty { get => tableNotEmpty; set => tableNotEmpty = value; }

    #endregion

    /// <summary>
    /// Appends each condition's referenced columns to the caller's list, and nothing here filters
    /// or removes duplicates.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        NoDuplicates.CollectColumnNames(refColumnNames);
        HasNonEmptyValues.CollectColumnNames(refColumnNames);
        NoEmptyValues.CollectColumnNames(refColumnNames);
        NoErrors.CollectColumnNames(refColumnNames);
        MatchesRegEx.CollectColumnNames(refColumnNames);
        ValuesFromColumn.CollectColumnNames(refColumnNames);
        TableNotEmpty.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        NoDuplicates.CollectParameterNames(refParameterNames);
        HasNonEmptyValues.CollectParameterNames(refParameterNames);
        NoEmptyValues.CollectParameterNames(refParameterNames);
        NoErrors.CollectParameterNames(refParameterNames);
        MatchesRegEx.CollectParameterNames(refParameterNames);
        ValuesFromColumn.CollectParameterNames(refParameterNames);
        TableNotEmpty.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// All seven conditions report into the same ErrorCollection, so their errors appear in this
    /// order.
    /// </summary>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        NoDuplicates.ValidateProperties(res, parameters);
        HasNonEmptyValues.ValidateProperties(res, parameters);
        NoEmptyValues.ValidateProperties(res, parameters);
        NoErrors.ValidateProperties(res, parameters);
        MatchesRegEx.ValidateProperties(res, parameters);
        ValuesFromColumn.ValidateProperties(res, parameters);
        TableNotEmpty.ValidateProperties(res, parameters);
    }

    /// <summary>
    /// Each of the first six conditions is read from its named child element with no presence
    /// check.
    /// </summary>
    public override void Read(XElement data)
    {
        NoDuplicates.Read(data.Element(nameof(NoDuplicates)));
        HasNonEmptyValues.Read(data.Element(nameof(HasNonEmptyValues)));
        NoEmptyValues.Read(data.Element(nameof(NoEmptyValues)));
        NoErrors.Read(data.Element(nameof(NoErrors)));
        MatchesRegEx.Read(data.Element(nameof(MatchesRegEx)));
        ValuesFromColumn.Read(data.Element(nameof(ValuesFromColumn)));
        // When the data has no TableNotEmpty element, the condition stays as the constructor built
        // it, text keys included.
        if (data.Element(nameof(TableNotEmpty)) != null)
        {
            TableNotEmpty.Read(data.Element(nameof(TableNotEmpty)));
        }
    }

    public override XElement Save(string name)
    {
        // Save writes all seven elements, so data written here includes TableNotEmpty when it is
        // read back.
        return new XElement(name,
          NoDuplicates.Save(nameof(NoDuplicates)),
          HasNonEmptyValues.Save(nameof(HasNonEmptyValues)),
          NoEmptyValues.Save(nameof(NoEmptyValues)),
          NoErrors.Save(nameof(NoErrors)),
          MatchesRegEx.Save(nameof(MatchesRegEx)),
          ValuesFromColumn.Save(nameof(ValuesFromColumn)),
          TableNotEmpty.Save(nameof(TableNotEmpty))
        );
    }

    public override void GenerateDocumentation(Step step)
    {
        // The conditions become items of one unordered list, which is added to the step after this
        // paragraph.
        step.AddParagraph("for_all_column_values");
        List list = new(ListType.Unordered);
        step.Items.Add(list);
        NoDuplicates.GenerateDocumentation(list, ["The_column"]);
        HasNonEmptyValues.GenerateDocumentation(list, ["The_column_has"]);
        NoEmptyValues.GenerateDocumentation(list, ["The_column"]);
        NoErrors.GenerateDocumentation(list, ["The_column"]);
        MatchesRegEx.GenerateDocumentation(list, ["The_column"]);
        ValuesFromColumn.GenerateDocumentation(list, ["The_column"]);
        // Uses the overload that takes one description string, the same key set as
        // DefaultDescription in the constructor.
        TableNotEmpty.GenerateDocumentation(list, "the_table_to_be_verified");
    }

    public override VerificationBase Clone(VerifyAction action)
    {
        // The conditions the new instance built in its own constructor are replaced by clones
        // owned by it.
        GeneralVerification result = new(action);
        result.NoDuplicates = NoDuplicates.Clone(result);
        result.HasNonEmptyValues = HasNonEmptyValues.Clone(result);
        result.NoEmptyValues = NoEmptyValues.Clone(result);
        result.NoErrors = NoErrors.Clone(result);
        result.MatchesRegEx = MatchesRegEx.Clone(result);
        result.ValuesFromColumn = ValuesFromColumn.Clone(result);
        result.TableNotEmpty = TableNotEmpty.Clone(result);
        return result;
    }
}
