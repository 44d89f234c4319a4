/*
 * Holds eight column-name checks for a verify action, each created in the constructor with this
 * verification as its parent. Every operation here, whether collecting column or parameter names,
 * validating, reading, saving, documenting or cloning, simply fans out to the eight conditions in
 * one fixed order and adds nothing of its own. Read and Save must use the same child element names
 * pairwise, or a saved verification will not load back into the matching condition. Cloning builds
 * a fresh verification for the given parent action and then swaps in copies of the conditions that
 * are bound to that new instance.
 */
namespace Morph.CSContracts.Actions.Verify;

using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

/// <summary>
/// This class represents column names verification condition.
/// </summary>
[HelpTopic("verify-columnnames")]
[ActionCapability(ActionCapability.VerifyData)]
public class ColumnNamesVerification : VerificationBase
{
    /// <summary>
    /// Each field is set in the constructor and replaced only through its property setter, which
    /// stores the given condition with no check.
    /// </summary>
    private VerificationConditionColumnValues namesFromColumn;
    private VerificationConditionCharacters characters;
    private VerificationConditionText columnExists;
    private VerificationConditionText columnDoesNotExist;
    private VerificationConditionText allColumnNamesContain;
    private VerificationConditionText noColumnNameContains;
    private VerificationConditionNumber columnCountLess;
    private VerificationConditionNumber columnCountGreater;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="action">Parent action.</param>
    public ColumnNamesVerification(VerifyAction action)
        : base(action)
    {
        // The captions passed here match the labels later passed to GenerateDocumentation, except
        // for Characters, which takes no caption in either place.
        NamesFromColumn = new VerificationConditionColumnValues(this, "Make sure column names are correct");
        Characters = new VerificationConditionCharacters(this);
        ColumnExists = new VerificationConditionText(this, "Specific column exists");
        ColumnDoesNotExist = new VerificationConditionText(this, "Specific column does not exist");
        AllColumnNamesContain = new VerificationConditionText(this, "Every column name contains");
        NoColumnNameContains = new VerificationConditionText(this, "No column name contains");
        ColumnCountLess = new VerificationConditionNumber(this, "The number of the columns is less than");
        ColumnCountGreater = new VerificationConditionNumber(this, "The number of the columns is greater than");
    }

    /// <summary>
    /// Gets or sets column which contains column names.
    /// </summary>
    public VerificationConditionColumnValues NamesFromColumn
    {
        get { return namesFromColumn; }
        set { namesFromColumn = value; }
    }

    /// <summary>
    /// Gets or sets allowed characters in column names.
    /// </summary>
    public VerificationConditionCharacters Characters
    {
        get { return characters; }
        set { characters = value; }
    }

    /// <summary>
    /// Gets or sets column which must exist.
    /// </summary>
    public VerificationConditionText ColumnExists
    {
        get { return columnExists; }
        set { columnExists = value; }
    }

    /// <summary>
    /// Gets or sets column which must not exist.
    /// </summary>
    public VerificationConditionText ColumnDoesNotExist
    {
        get { return columnDoesNotExist; }
        set { columnDoesNotExist = value; }
    }

    /// <summary>
    /// Gets or sets column part that must be contained in every column name.
    /// </summary>
    public VerificationConditionText AllColumnNamesContain
    {
        get { return allColumnNamesContain; }
        set { allColumnNamesContain = value; }
    }

    /// <summary>
    /// Gets or sets column part that must not be contained in any column name.
    /// </summary>
    public VerificationConditionText NoColumnNameContains
    {
        get { return noColumnNameContains; }
        set { noColumnNameContains = value; }
    }

    /// <summary>
    /// Gets or sets column names count limit.
    /// </summary>
    public VerificationConditionNumber ColumnCountLess
    {
        get { return columnCountLess; }
        set { columnCountLess = value; }
    }

    /// <summary>
    /// Gets or sets column names count limit.
    /// </summary>
    public VerificationConditionNumber ColumnCountGreater
    {
        get { return columnCountGreater; }
        set { columnCountGreater = value; }
    }

    /// <inheritdoc />
    public override void CollectColumnNames(List<String> refColumnNames)
    {
        // All eight conditions append into the same caller-owned list in declaration order, so the
        // list holds the names from every condition, whether or not they repeat.
        NamesFromColumn.CollectColumnNames(refColumnNames);
        Characters.CollectColumnNames(refColumnNames);
        ColumnExists.CollectColumnNames(refColumnNames);
        ColumnDoesNotExist.CollectColumnNames(refColumnNames);
        AllColumnNamesContain.CollectColumnNames(refColumnNames);
        NoColumnNameContains.CollectColumnNames(refColumnNames);
        ColumnCountLess.CollectColumnNames(refColumnNames);
        ColumnCountGreater.CollectColumnNames(refColumnNames);
    }

    /// <inheritdoc />
    public override void CollectParameterNames(List<String> refParameterNames)
    {
        // Parameter names are gathered the same way as column names, into one shared list supplied
        // by the caller.
        NamesFromColumn.CollectParameterNames(refParameterNames);
        Characters.CollectParameterNames(refParameterNames);
        ColumnExists.CollectParameterNames(refParameterNames);
        ColumnDoesNotExist.CollectParameterNames(refParameterNames);
        AllColumnNamesContain.CollectParameterNames(refParameterNames);
        NoColumnNameContains.CollectParameterNames(refParameterNames);
        ColumnCountLess.CollectParameterNames(refParameterNames);
        ColumnCountGreater.CollectParameterNames(refParameterNames);
    }

    /// <inheritdoc />
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // Validation never stops early: each condition adds its own errors to res, so one call can
        // report problems from several conditions at once.
        NamesFromColumn.ValidateProperties(res, parameters);
        Characters.ValidateProperties(res, parameters);
        ColumnExists.ValidateProperties(res, parameters);
        ColumnDoesNotExist.ValidateProperties(res, parameters);
        AllColumnNamesContain.ValidateProperties(res, parameters);
        NoColumnNameContains.ValidateProperties(res, parameters);
        ColumnCountLess.ValidateProperties(res, parameters);
        ColumnCountGreater.ValidateProperties(res, parameters);
    }

    /// <inheritdoc />
    public override void Read(XElement data)
    {
        // The element names must match those written by Save; a missing child comes back from
        // Element as null and is passed to that condition's Read unchanged.
        NamesFromColumn.Read(data.Element("NamesFromColumn"));
        Characters.Read(data.Element("Characters"));
        ColumnExists.Read(data.Element("ColumnExists"));
        ColumnDoesNotExist.Read(data.Element("ColumnDoesNotExist"));
        AllColumnNamesContain.Read(data.Element("AllColumnNamesContain"));
        NoColumnNameContains.Read(data.Element("NoColumnNameContains"));
        ColumnCountLess.Read(data.Element("ColumnCountLess"));
        ColumnCountGreater.Read(data.Element("ColumnCountGreater"));
    }

    /// <inheritdoc />
    public override XElement Save(String name)
    {
        // Child elements are written in the same order and with the same names that Read looks
        // for, for example NamesFromColumn is saved under "NamesFromColumn" and read back from it.
        return new XElement(name,
            NamesFromColumn.Save("NamesFromColumn"),
            Characters.Save("Characters"),
            ColumnExists.Save("ColumnExists"),
            ColumnDoesNotExist.Save("ColumnDoesNotExist"),
            AllColumnNamesContain.Save("AllColumnNamesContain"),
            NoColumnNameContains.Save("NoColumnNameContains"),
            ColumnCountLess.Save("ColumnCountLess"),
            ColumnCountGreater.Save("ColumnCountGreater"));
    }

    /// <inheritdoc />
    public override void GenerateDocumentation(Step step)
    {
        // The heading paragraph goes in before the list so that it appears above the conditions in
        // the generated step.
        step.AddParagraph("Validate column names if the following condition is specified:");

        // The list is attached to the step first and then filled; each condition's
        // GenerateDocumentation adds its own entry to this same list object.
        List list = new List(ListType.Unordered);
        step.Items.Add(list);

        NamesFromColumn.GenerateDocumentation(list, "Make sure column names are correct");
        Characters.GenerateDocumentation(list);
        ColumnExists.GenerateDocumentation(list, "Specific column exists");
        // This is the only condition given a third argument, "Obsolete", besides its caption.
        ColumnDoesNotExist.GenerateDocumentation(list, "Specific column does not exist", "Obsolete");
        AllColumnNamesContain.GenerateDocumentation(list, "Every column name contains");
        NoColumnNameContains.GenerateDocumentation(list, "No column name contains");
        ColumnCountLess.GenerateDocumentation(list, "The number of the columns is less than");
        ColumnCountGreater.GenerateDocumentation(list, "The number of the columns is greater than");
    }

    /// <inheritdoc />
    public override VerificationBase Clone(VerifyAction action)
    {
        // The constructor creates eight default conditions owned by the clone, and the lines below
        // replace each of them with a copy of this instance's condition.
        ColumnNamesVerification clone = new ColumnNamesVerification(action);

        // Passing clone rather than this makes each copied condition belong to the new
        // verification, so the copy does not point back to the original.
        clone.NamesFromColumn = NamesFromColumn.Clone<VerificationConditionColumnValues>(clone);
        clone.Characters = Characters.Clone<VerificationConditionCharacters>(clone);
        clone.ColumnExists = ColumnExists.Clone<VerificationConditionText>(clone);
        clone.ColumnDoesNotExist = ColumnDoesNotExist.Clone<VerificationConditionText>(clone);
        clone.AllColumnNamesContain = AllColumnNamesContain.Clone<VerificationConditionText>(clone);
        clone.NoColumnNameContains = NoColumnNameContains.Clone<VerificationConditionText>(clone);
        clone.ColumnCountLess = ColumnCountLess.Clone<VerificationConditionNumber>(clone);
        clone.ColumnCountGreater = ColumnCountGreater.Clone<VerificationConditionNumber>(clone);

        // The returned verification is attached to the action given as the argument, not to this
        // instance's parent.
        return clone;
    }
}
