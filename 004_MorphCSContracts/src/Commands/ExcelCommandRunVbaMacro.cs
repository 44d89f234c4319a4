/*
 * Command that runs a VBA macro in a workbook, with a macro name, up to MaxArgumentCount typed
 * arguments, an option to capture the return value, and a choice of failing or warning when the
 * macro errors. Validation first checks the name as a required typed text. Only if that passes
 * does it resolve the name and check its final dotted segment with ValidateMacroName. The
 * documentation builds one paragraph per optional feature, and the failure option must be Fail or
 * Warn or it throws.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Attributes;
using Capabilities;
using Documentation;
using Errors;
using Parameters;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Util;

/// <summary>
/// CSContracts.ExcelCommandRunVbaMacro
/// </summary>
[ActionCapabilityAttribute(ActionCapability.RunVbaMacro)]
[HelpTopic("excelcommand-runvbamacro")]
public class ExcelCommandRunVbaMacro : ExcelCommandBase
{
    /// <summary>
    /// Upper bound passed to the argument collection's validation.
    /// </summary>
    public const int MaxArgumentCount = 10;
    private bool captureReturnValue;
    private ExcelCommandMacroFailureOption macroFailureOption;
    private TypifiedText macroName = new TypifiedText(TypifiedTextType.Text);
    private TypifiedTextCollection macroArguments = new TypifiedTextCollection("Macro argument");

    public ExcelCommandRunVbaMacro(ExcelCommandAction action)
      : base(action)
    {
    }

    public TypifiedText MacroName { get => macroName; set => macroName = value; }

    public TypifiedTextCollection MacroArguments { get => macroArguments; set => macroArguments = value; }

    public bool CaptureReturnValue { get => captureReturnValue; set => captureReturnValue = value; }

    public ExcelCommandMacroFailureOption MacroFailureOption { get => macroFailureOption; set => macroFailureOption = value; }

    public override string GetDescription(TypifiedPath fileName) => "Run VBA macro " + this.MacroName.ToString("'", "'", false, string.Empty) + " in workbook " + fileName.ToString(true, "'");

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.MacroName.CollectParameterNames(refParameterNames);
        this.MacroArguments.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.MacroName.CollectColumnNames(refColumnNames);
        this.MacroArguments.CollectColumnNames(refColumnNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The name-format check runs only when the basic validation returns true, so a missing or
        // invalid name is not reported twice.
        if (this.MacroName.ValidateProperties(res, "Macro name", true, parameters, this.FirstInput))
        {
            // Resolves the name through parameters and the first input before the syntax check.
            string str = ExcelCommandRunVbaMacro.ValidateMacroName(this.MacroName.GetTextValue(parameters, this.FirstInput, false));
            if (!string.IsNullOrEmpty(str))
                res.AddError(new InvalidPropertyValueError("macro name", str));
        }
        this.MacroArguments.ValidateProperties(res, "Macro arguments", true, parameters, this.FirstInput, MaxArgumentCount);
    }

    public override void Read(XElement data)
    {
        this.MacroName.Read(data.Element("macroname"));
        this.MacroArguments.Read(data.Element("Arguments"));
        this.CaptureReturnValue = XmlUtil.GetXAttributeBoolValue(data, "CaptureReturnValue", false);
        // A missing attribute gives Fail, so by default a macro error aborts the job.
        this.MacroFailureOption = XmlUtil.GetXAttributeEnumValue(data, "MacroFailureOption", ExcelCommandMacroFailureOption.Fail);
    }

    public override XElement Save(string name) => new XElement((XName)name, this.MacroName.Save("macroname"), this.MacroArguments.Save("Arguments"), XmlUtil.CreateAttribute("CaptureReturnValue", this.CaptureReturnValue), XmlUtil.CreateAttribute("MacroFailureOption", this.MacroFailureOption));

    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandRunVbaMacro(action) { MacroName = this.MacroName.Clone(), MacroArguments = this.MacroArguments.Clone(), CaptureReturnValue = this.CaptureReturnValue, MacroFailureOption = this.MacroFailureOption };

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        step.Description.AddText("Run VBA macro " + this.MacroName.ToString("'", "'", false, string.Empty) + " in workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        step.Description.AddText(".", null);
        // The argument paragraph and list are added only when the collection is non-null and has
        // items.
        if (!CollectionUtil.IsListNullOrEmpty(this.MacroArguments))
        {
            step.AddParagraph("The macro is called with the following arguments, in this order:");
            this.MacroArguments.GenerateDocumentation(step, true);
        }
        if (this.CaptureReturnValue)
            step.AddParagraph("The return value from the macro is captured and added to the output dataset as a new column.");
        string str;
        // Any failure option other than Fail or Warn throws, so a new enum member needs a case
        // here.
        switch (this.MacroFailureOption)
        {
            case ExcelCommandMacroFailureOption.Fail:
                str = "be aborted with an error";
                break;
            case ExcelCommandMacroFailureOption.Warn:
                str = "continue to execute, with a warning";
                break;
            default:
                throw new Exception("Enum value unexpectedly not handled.");
        }
        step.AddParagraph("In case the macro terminates with an error, the job will " + str);
    }

    /// <summary>
    /// Only the part after the last '.' is checked, and null means the name is valid. For example,
    /// "Module1.Run_2" checks "Run_2" and passes, while "Module1.9x" matches the pattern but fails
    /// as starting with a digit. The length test comes first, so the pattern's 256-character
    /// allowance never decides.
    /// </summary>
    public static string ValidateMacroName(string fullName)
    {
        // The caller must pass a non-empty name.
        StringUtil.EnsureNonEmptyStringArgument(fullName, "fullName");
        string[] strArray = fullName.Split('.');
        string input = strArray[strArray.Length - 1];
        return input.Length > byte.MaxValue ? "may not be longer than 255 characters" : (!Regex.IsMatch(input, "^[0-9A-Za-z][_0-9A-Za-z]{0,255}$") ? "must start with a letter or a digit, and contain only letters, digits, and underscores" : (!Regex.IsMatch(input, "^[0-9]") ? null : "may not start with a digit"));
    }
}
