/*
 * Command that lists worksheets, named ranges or both from a workbook, depending on Mode. The
 * optional SheetIndex column only applies to modes that include worksheets, and
 * EnableAddColumnWithSheetPosition is the single check that Read, Save, column collection and
 * documentation all consult. As a result, the flag is neither read, saved nor documented in the
 * named-ranges-only mode.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Attributes;
using Capabilities;
using Documentation;
using System.Collections.Generic;
using System.Xml.Linq;
using Util;

/// <summary>
/// CSContracts.ExcelCommandListSheetsRanges
/// </summary>
[ActionCapabilityAttribute(ActionCapability.ListExcelSheets)]
[ActionCapabilityAttribute(ActionCapability.ListExcelRanges)]
[HelpTopic("excelcommand-listsheetsranges")]
public class ExcelCommandListSheetsRanges : ExcelCommandBase
{
    private ExcelCommandListSheetsRangesMode mode;
    private bool addColumnWithSheetPosition;

    public ExcelCommandListSheetsRanges(ExcelCommandAction action)
      : base(action)
    {
    }

    public ExcelCommandListSheetsRangesMode Mode { get => mode; set => mode = value; }

    public bool AddColumnWithSheetPosition { get => addColumnWithSheetPosition; set => addColumnWithSheetPosition = value; }

    public override string GetDescription(TypifiedPath fileName) => "List " + this.GetModeText() + " from workbook " + fileName.ToString(true, "'");

    public override void CollectColumnNames(System.Collections.Generic.List<string> refColumnNames)
    {
        // An output column is reported only for modes with worksheets. It is reported even when
        // AddColumnWithSheetPosition is false, because the flag itself is not checked here.
        if (!ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.Mode))
            return;
        refColumnNames.Add("SheetIndex");
    }

    /// <summary>
    /// Picks one of the three labels by the mode's integer value, so the order of these strings
    /// must follow the order of the enum members.
    /// </summary>
    private string GetModeText() => HelperUtil.Choose((int)this.Mode, "worksheets", "named ranges", "worksheets and named ranges");

    public override void Read(XElement data)
    {
        // A missing Mode attribute falls back to Sheets.
        this.Mode = XmlUtil.GetXAttributeEnumValue(data, "Mode", ExcelCommandListSheetsRangesMode.Sheets);
        // In named-ranges mode the flag is not read, so it keeps its current value, which is false
        // on a new instance.
        if (!ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.Mode))
            return;
        this.AddColumnWithSheetPosition = XmlUtil.GetXAttributeBoolValue(data, "AddColumnWithSheetPosition", false);
    }

    public override XElement Save(string name)
    {
        XElement element = new XElement((XName)name, XmlUtil.CreateAttribute("Mode", this.Mode));
        // Writes the flag only when the mode allows it, which mirrors Read. In named-ranges mode
        // the saved XML therefore carries only Mode.
        if (ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.Mode))
            element.Add(XmlUtil.CreateAttribute("AddColumnWithSheetPosition", this.AddColumnWithSheetPosition));
        return element;
    }

    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandListSheetsRanges(action) { Mode = this.Mode, AddColumnWithSheetPosition = this.AddColumnWithSheetPosition };

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        step.Description.AddText("List " + this.GetModeText() + " from workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        step.Description.AddText(".", null);
        // The SheetIndex sentence is added only when the mode includes worksheets and the flag is
        // set.
        if (!ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.Mode) || !this.AddColumnWithSheetPosition)
            return;
        step.Description.AddText(" For worksheets, the additional column \"SheetIndex\" identifies the index of each worksheet in the workbook.", null);
    }

    public static bool EnableAddColumnWithSheetPosition(
      ExcelCommandListSheetsRangesMode mode)
    {
        // True for Sheets and SheetsAndNamedRanges, and false for any other mode.
        return HelperUtil.IsOneOf(mode, ExcelCommandListSheetsRangesMode.Sheets, ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges);
    }
}
