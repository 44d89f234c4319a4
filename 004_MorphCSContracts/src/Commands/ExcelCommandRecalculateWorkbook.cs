/*
 * Command that recalculates a workbook, with one flag for rebuilding all relationships. That flag
 * is the only state it stores in XML as an attribute, carries over in Clone and reflects in the
 * documentation text.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Attributes;
using Capabilities;
using Documentation;
using System.Xml.Linq;
using Util;

/// <summary>
/// CSContracts.ExcelCommandRecalculateWorkbook
/// </summary>
[ActionCapabilityAttribute(ActionCapability.RecalculateExcelWorkbook)]
[HelpTopic("excelcommand-recalculateworkbook")]
public class ExcelCommandRecalculateWorkbook : ExcelCommandBase
{
    private bool rebuildingAllRelationships;

    public ExcelCommandRecalculateWorkbook(ExcelCommandAction action)
      : base(action)
    {
    }

    public bool RebuildingAllRelationships { get => rebuildingAllRelationships; set => rebuildingAllRelationships = value; }

    public override string GetDescription(TypifiedPath fileName) => "Recalculate workbook " + fileName.ToString(true, "'");

    /// <summary>
    /// A missing attribute reads as false, so XML without it gives a plain recalculation.
    /// </summary>
    public override void Read(XElement data) => this.RebuildingAllRelationships = XmlUtil.GetXAttributeBoolValue(data, "RebuildingAllRelationships", false);

    public override XElement Save(string name) => new XElement((XName)name, XmlUtil.CreateAttribute("RebuildingAllRelationships", this.RebuildingAllRelationships));

    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandRecalculateWorkbook(action) { RebuildingAllRelationships = this.RebuildingAllRelationships };

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        step.Description.AddText("Recalculate workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        // When the flag is set, the extra clause goes between the file name and the closing
        // period.
        if (this.RebuildingAllRelationships)
            step.Description.AddText(", rebuilding all dependentcies from scratch, and", null);
        step.Description.AddText(".", null);
    }
}
