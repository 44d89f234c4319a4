using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions;

/// <summary>
/// A user provided application or Windows script file is executed and optionally halts the Morph job if exit code is not zero.
/// </summary>
[DisplayName("Run program")]
[HelpTopic("runprogram")]
[MiniHelp("Run an external application. If no application specified the command line will be executed as a Windows shell command.")]
[ActionCategory("Workflow", "External")]
[ActionCapability(ActionCapability.ExecuteCommandOrScript)]
[UnavailableInFreeVersion]
public class RunProgramAction : ActionBase, IActionWithExternalProgram
{
  #region Private fields

  private TypifiedPath _programPath = new TypifiedPath();
  private TypifiedExpression _workingDirectory = new TypifiedExpression(TypifiedExpressionType.Constant);
  private bool _useCalculatedArguments = false;
  private string _arguments = string.Empty;
  private bool _haltIfExitCodeIsNotZero = true;
  private bool _captureOutput = false;

  #endregion Private fields

  #region Constructor

  public RunProgramAction() : base(1, 1)
  {
  }

  #endregion Constructor

  #region Public properties

  /// <summary>
  /// Path to script or executable that are client side.
  /// </summary>
  public TypifiedPath ProgramPath
  {
    get => _programPath;
    set => _programPath = value;
  }

  /// <summary>
  /// Set the working directory when executing the program, script or OS command.
  /// </summary>
  public TypifiedExpression WorkingDirectory
  {
    get => _workingDirectory;
    set => _workingDirectory = value;
  }

  /// <summary>
  /// Whether or not to use calculated argument text or plain text input passed to ProgramPath.
  /// </summary>
  public bool UseCalculatedArguments
  {
    get => _useCalculatedArguments;
    set => _useCalculatedArguments = value;
  }

  /// <summary>
  /// Arguments passed to the script or executable, text or calculated expression.
  /// </summary>
  public string Arguments
  {
    get => _arguments;
    set => _arguments = value;
  }

  /// <summary>
  /// Whether or not the job should stop (false) or continue (true) if exit code from program is not zero.
  /// </summary>
  public bool HaltIfExitCodeIsNotZero
  {
    get => _haltIfExitCodeIsNotZero;
    set => _haltIfExitCodeIsNotZero = value;
  }

  /// <summary>
  /// Whether or not console output should be captured. If so, each line of output is logged with log type Trace.
  /// </summary>
  public bool CaptureOutput
  {
    get => _captureOutput;
    set => _captureOutput = value;
  }

  #endregion Public properties

  #region Overriden methods

  protected override void ValidatePropertiesOverride(ErrorCollection res)
  {
    // Check that file exists
    ProgramPath.ValidateProperties(res, RunProgramActionStrings.SectionPathToProgram, false, Project, Module.Parameters, FirstInput, true);

    // Paths
    WorkingDirectory.ValidateProperties(res, RunProgramActionStrings.SectionWorkingDirectory, false, null);
  }
  
  public override string Description
  {
    get
    {
      if (ArePropertiesValid)
      {
        // An empty or whitespace program path means the command line is run as an OS command.
        if (string.IsNullOrWhiteSpace(ProgramPath.Value))
        {
          return "Run OS command";
        }

        // A file path is shown with its special directory prefix; a parameter-typed path shows the
        // parameter name instead.
        return "Run program " + (ProgramPath.Type == TypifiedPathType.Path ? ProgramPath.ToString(false) : ContractsUtil.ParameterName(ProgramPath.Value));
      }

      return null;
    }
  }

  /// <inheritdoc/>
  public override bool CausesSideEffects => true;
  
  public override void CollectParameterNames()
  {
    if (UseCalculatedArguments)
    {
      // Calculated arguments are parsed as a formula and plain text as a parameter text template,
      // so the same string yields different parameter names in each mode.
      CollectParameterNames(FormulaModule.CollectParamNames(Arguments));
    }
    else
    {
      CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(Arguments));
    }
    
    ProgramPath.CollectParameterNames(RefParameterNames);
    WorkingDirectory.CollectParameterNames(RefParameterNames);
  }

  public override void CollectColumnNames()
  {
    // Columns are taken from the arguments only in calculated mode; plain text arguments add none
    // here.
    if (UseCalculatedArguments)
    {
      CollectColumnNames(FormulaModule.CollectFieldNames(Arguments));
    }

    ProgramPath.CollectColumnNames(RefColumnNames);
    WorkingDirectory.CollectColumnNames(RefColumnNames);
  }

  public override void ReadOverride(XElement data)
  {
    _programPath.Read(data.Element(ActionXmlNames.ProgramPath));
    _workingDirectory.Read(data.Element(ActionXmlNames.WorkingDirectory));

    // These defaults match the field initializers, so a missing attribute loads the same value a
    // new action has.
    UseCalculatedArguments = XmlUtil.GetXAttributeBoolValue(data, ActionXmlNames.UseCalculatedArguments, false);
    Arguments = XmlUtil.GetXElementValue(data, ActionXmlNames.Arguments, string.Empty);
    // Only the exact text "&amp;lt;" is turned into "&lt;"; no other entity in the arguments is
    // changed.
    Arguments = Arguments.Replace("&amp;lt;", "&lt;");
    
    // A file without this attribute halts on a non-zero exit code.
    HaltIfExitCodeIsNotZero = XmlUtil.GetXAttributeBoolValue(data, ActionXmlNames.HaltIfExitCodeIsNotZero, true);
    CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, ActionXmlNames.CaptureOutput, false);
  }

  public override XElement Save(string name)
  {
    XElement res = base.Save(name);

    res.Add(_programPath.Save(ActionXmlNames.ProgramPath));
    res.Add(_workingDirectory.Save(ActionXmlNames.WorkingDirectory));
    res.Add(XmlUtil.CreateAttribute(ActionXmlNames.UseCalculatedArguments, UseCalculatedArguments));
    // The Arguments element is left out when empty, and Read falls back to an empty string, so the
    // round trip keeps it empty.
    XmlUtil.AddCDataElementIfNotEmpty(res, ActionXmlNames.Arguments, Arguments);
    res.Add(XmlUtil.CreateAttribute(ActionXmlNames.HaltIfExitCodeIsNotZero, HaltIfExitCodeIsNotZero));
    res.Add(XmlUtil.CreateAttribute(ActionXmlNames.CaptureOutput, CaptureOutput));

    return res;
  }
  
  public override ActionBase Clone()
  {
    RunProgramAction a = base.Clone<RunProgramAction>();
    
    a.ProgramPath = ProgramPath.Clone();
    a.WorkingDirectory = WorkingDirectory.Clone();
    a.UseCalculatedArguments = UseCalculatedArguments;
    a.Arguments = Arguments;
    a.HaltIfExitCodeIsNotZero = HaltIfExitCodeIsNotZero;
    a.CaptureOutput = CaptureOutput;
    
    return a;
  }

  public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
  {
    string text;

    // Documentation also treats a path that prints as "NULL" as no program, which Description does
    // not.
    if (string.IsNullOrWhiteSpace(ProgramPath.Value) || ProgramPath.ToString(true) == "NULL")
    {
      text = "Run OS command ";
    }
    else
    {
      text = "Run program ";

      if (ProgramPath.Type == TypifiedPathType.Parameter)
      {
        text += "from";
      }

      text += ProgramPath.ToString(false);
    }
    
    step.Description.AddText(text, null);

    if (!string.IsNullOrWhiteSpace(WorkingDirectory.Value))
    {
      step.Description.AddText(" with working directory ", null);
      step.Description.AddExpression(WorkingDirectory.Value, WorkingDirectory.Type == TypifiedExpressionType.Constant);
    }

    if (!string.IsNullOrWhiteSpace(Arguments))
    {
      // Plain text arguments are shown inline in the description; calculated ones get their own
      // expression paragraph.
      if (!UseCalculatedArguments)
      {
        step.Description.AddText(" using plain text arguments ", null);
        step.Description.AddFileName(Arguments);
      }
      else
      {
        step.Description.AddText(" using calculated arguments", null);
        step.AddParagraph(new ExpressionText(Arguments, false));
      }
    }
    
    // The closing sentence is built only when at least one flag is set. With both set it reads "
    // If ExitCode is not 0 the job is halted and what the program outputs is logged."
    if (HaltIfExitCodeIsNotZero || CaptureOutput)
    {
      string text2 = " If ";
      if (HaltIfExitCodeIsNotZero)
      {
        text2 += "ExitCode is not 0 the job is halted";
      }

      if (HaltIfExitCodeIsNotZero && CaptureOutput)
      {
        text2 += " and ";
      }

      if (CaptureOutput)
      {
        text2 += "what the program outputs is logged";
      }

      step.AddParagraph(text2 + ".");
    }
  }
  
  #endregion Overriden methods
}
