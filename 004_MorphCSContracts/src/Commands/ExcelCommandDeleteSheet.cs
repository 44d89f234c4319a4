/*
 * Command that deletes one named worksheet from a workbook, where the sheet name is a typed text
 * value. Parameter collection, column collection, validation, XML round-trip and cloning all pass
 * straight through to that single TypifiedText. The description text and the documentation text
 * are built from the same wording.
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
/// CSContracts.ExcelCommandDeleteSheet
/// </summary>
[ActionCapabilityAttribute(ActionCapability.DeleteExcelSheet)]
[HelpTopic("excelcommand-deletesheet")]
public class ExcelCommandDeleteSheet : ExcelCommandBase
{
    /// <summary>
    /// Starts as a List-type text, so a new command begins in list mode until Read or the SheetName
    /// setter replaces it.
    /// </summary>
    private TypifiedText sheetName = new TypifiedText(TypifiedTextType.List);

    public ExcelCommandDeleteSheet(ExcelCommandAction action)
      : base(action)
    {
    }

    public TypifiedText SheetName { get => sheetName; set => sheetName = value; }

    public override string GetDescription(TypifiedPath fileName) => "Delete worksheet \"" + this.SheetName.ToString("'", "'", false, string.Empty) + "\" from workbook " + fileName.ToString(true, "'");

    public override void CollectParameterNames(List<string> refParameterNames) => this.SheetName.CollectParameterNames(refParameterNames);

    public override void CollectColumnNames(List<string> refColumnNames) => this.SheetName.CollectColumnNames(refColumnNames);

    /// <summary>
    /// The true argument marks the sheet name as required, and FirstInput lets column references be
    /// checked against the input dataset.
    /// </summary>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters) => this.SheetName.ValidateProperties(res, "Sheet name", true, parameters, this.FirstInput);

    /// <summary>
    /// Read and Save must agree on the child element name "SheetName", or a saved command would
    /// load back with an unset name.
    /// </summary>
    public override void Read(XElement data) => this.SheetName.Read(data.Element("SheetName"));

    public override XElement Save(string name) => new XElement(name, this.SheetName.Save("SheetName"));

    /// <summary>
    /// The sheet name is cloned and not shared, so editing the copy's name leaves this command
    /// unchanged.
    /// </summary>
    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandDeleteSheet(action) { SheetName = this.SheetName.Clone() };

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        step.Description.AddText("Delete worksheet \"" + this.SheetName.ToString("'", "'", false, string.Empty) + "\" from workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        step.Description.AddText(".", null);
    }
}
