/*
 * Command that renames a worksheet from a current name to a new name, both held as typed text
 * values. Both names take part in parameter collection, column collection, validation and the XML
 * round-trip. Validation adds worksheet-name rule checks on the new name only when it is literal
 * text.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Attributes;
using Capabilities;
using Documentation;
using Errors;
using Parameters;
using System.Collections.Generic;
using System.Xml.Linq;
using Util;

/// <summary>
/// CSContracts.ExcelCommandRenameSheet
/// </summary>
[ActionCapabilityAttribute(ActionCapability.RenameExcelSheet)]
[HelpTopic("excelcommand-renamesheet")]
public class ExcelCommandRenameSheet : ExcelCommandBase
{
    /// <summary>
    /// The current name starts as a List-type text, while the new name below starts as plain Text.
    /// </summary>
    private TypifiedText currentName = new TypifiedText(TypifiedTextType.List);
    private TypifiedText newName = new TypifiedText(TypifiedTextType.Text);

    public ExcelCommandRenameSheet(ExcelCommandAction action)
      : base(action)
    {
    }

    public TypifiedText CurrentName { get => currentName; set => currentName = value; }

    public TypifiedText NewName { get => newName; set => newName = value; }

    public override string GetDescription(TypifiedPath fileName) => "Rename worksheet \"" + this.CurrentName.ToString("'", "'", false, string.Empty) + "\" to \"" + this.NewName.ToString("'", "'", false, string.Empty) + "\" in workbook " + fileName.ToString(true, "'");

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.CurrentName.CollectParameterNames(refParameterNames);
        this.NewName.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.CurrentName.CollectColumnNames(refColumnNames);
        this.NewName.CollectColumnNames(refColumnNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // Both names are required, and each is reported under its own label.
        this.CurrentName.ValidateProperties(res, "Current sheet name", true, parameters, this.FirstInput);
        this.NewName.ValidateProperties(res, "Sheet name", true, parameters, this.FirstInput);
        // Worksheet-name rules apply only to literal text. For other text types the actual name is
        // not known from the value itself, so the check stops here.
        if (this.NewName.Type != TypifiedTextType.Text)
            return;
        // ValidateWorksheetName returns null or empty when the name is acceptable, and an error
        // message otherwise.
        string str = ExportExcelAction.ValidateWorksheetName(this.NewName.Value);
        if (string.IsNullOrEmpty(str))
            return;
        res.AddError(new InvalidPropertyValueError("name", str));
    }

    public override void Read(XElement data)
    {
        this.CurrentName.Read(data.Element("CurrentSheetName"));
        // The new name is stored under the element "name", while the current name uses
        // "CurrentSheetName". Save uses the same two names.
        this.NewName.Read(data.Element("name"));
    }

    public override XElement Save(string name) => new XElement((XName)name, this.CurrentName.Save("CurrentSheetName"), this.NewName.Save("name"));

    /// <summary>
    /// Both typed texts are cloned, so the copy shares no mutable state with this command.
    /// </summary>
    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandRenameSheet(action) { CurrentName = this.CurrentName.Clone(), NewName = this.NewName.Clone() };

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        Paragraph description = step.Description;
        description.AddText("Rename worksheet \"" + this.CurrentName.ToString("'", "'", false, string.Empty) + "\" to \"" + this.NewName.ToString("'", "'", false, string.Empty) + "\" in workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        step.Description.AddText(".", null);
    }
}
