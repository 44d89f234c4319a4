/*
 * Command that resaves a workbook. It has no settings of its own, so it overrides only the
 * description, the documentation and Clone, and keeps the base's empty defaults for everything
 * else.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Attributes;
using Capabilities;
using Documentation;

/// <summary>
/// CSContracts.ExcelCommandReSave
/// </summary>
[ActionCapabilityAttribute(ActionCapability.ResaveExcelWorkbook)]
[HelpTopic("excelcommand-resave")]
public class ExcelCommandReSave : ExcelCommandBase
{
    public ExcelCommandReSave(ExcelCommandAction action)
      : base(action)
    {
    }

    public override string GetDescription(TypifiedPath fileName) => "Resave workbook " + fileName.ToString(true, "'");

    /// <summary>
    /// With no settings to copy, the clone only needs the new owning action.
    /// </summary>
    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandReSave(action);

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        step.Description.AddText("Resave workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        step.Description.AddText(".", null);
    }
}
