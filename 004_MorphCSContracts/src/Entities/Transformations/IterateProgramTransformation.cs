using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Defines a transformation for iterating over an each row of a table and running an external program.
	/// </summary>
  [DisplayName("Iterate program")]
  [MiniHelp(@"Run an external application once per each line in table.")]
	[Tags(new [] { "Workflow" })]
  [HelpTopic("iterateprogram")]
  public class IterateProgramTransformation : TransformationBase
	{
    #region Public properties

    /// <summary>
    /// Gets or sets the path of the program which will be run for each row in the input dataset.
    /// </summary>
    /// <value>The program path.</value>
    public TypifiedPath ProgramPath { get; set; }

    /// <summary>
    /// Gets or sets the working directory of the program which will be run.
    /// </summary>
    /// <value>The working directory.</value>
    public TypifiedExpression WorkingDirectory { get; set; }

    /// <summary>
    /// Gets or sets the program command line arguments, as an arbitrary string, possibly including
    /// column names in brackets where their actual values will be substituted.
    /// </summary>
    /// <value>The arguments.</value>
    /// <example>
    /// <para>For example, if the external application should accept column "FileName" for each row of the 
    /// dataset, the Arguments should be set to:</para>
    /// <para><code>&lt;FileName&gt;</code></para>
    /// </example>
    public string Arguments { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether overall project execution should abort if the program exits with
    /// a non-zero code for at least one row.
    /// </summary>
    /// <value>
    ///   <c>true</c> if project execution should halt if the external program returns a non-zero code; otherwise, <c>false</c>.
    /// </value>
    public bool HaltIfExitCodeIsNotZero { get; set; }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="IterateProgramTransformation"/> class.
    /// </summary>
    public IterateProgramTransformation()
      : base(oneFirstInput, onePrimaryOutput)
    {
      ProgramPath = new TypifiedPath();
      // The working directory starts as a constant expression.
      WorkingDirectory = new TypifiedExpression(TypifiedExpressionType.Constant);
      Arguments = string.Empty;
      // By default a non-zero exit code on any row stops the project run.
      HaltIfExitCodeIsNotZero = true;
    }
    
    /// <summary>
    /// Validates the properties specific to this transformation.
    /// </summary>
    /// <param name="proj">The project.</param>
    /// <param name="res">The collection of validation errors.</param>
    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      // The program path is not required, so an empty path passes validation; Description then
      // uses the blank text.
      ProgramPath.ValidateProperties(
        res,
        Resources.ProgramPath,
        false,
        proj.Parameters);
      WorkingDirectory.ValidateProperties(
        res, 
        Resources.WorkingDirectory,
        false);
    }
    
    #region Public overrides

    /// <summary>
    /// Gets the short transformation description based on its properties.
    /// </summary>
    public override string Description
    {
      get
      {
        if (ArePropertiesValid)
        {
          // An empty program path passes validation, so a separate blank description is needed.
          if (string.IsNullOrWhiteSpace(ProgramPath.Value))
          {
            return Resources.IterateProgramDescrBlank;
          }
          // Constant paths show the path itself; otherwise only the parameter name is shown.
          return Resources.IterateProgramDescr 
            + (ProgramPath.Type == TypifiedPathType.Constant 
              ? ProgramPath.ToString(true) 
              : ProgramPath.Value.ParameterName());
        }
        return null;
      }
    }

    /// <summary>
    /// Specifies whether the transformation causes side effects (e.g. sets variables or appends to project log).
    /// </summary>
    public override bool CausesSideEffects
    {
      // Unknown input counts as having side effects; a computed input with zero rows does not,
      // since the program would never run.
      get { return FirstInput == null || FirstInput.Dataset == null || FirstInput.Dataset.Length != 0; }
    }

    /// <summary>
    /// Collects the parameter names used in the transformation.
    /// </summary>
    public override void CollectParameterNames()
    {
      // Parameter names come from the argument template as well as from the path and working
      // directory.
      CollectParameterNames(Morph.FSContracts.Syntax.CollectParamNames(Arguments));
      ProgramPath.CollectParameterNames(RefParameterNames);
      WorkingDirectory.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Collects the column names.
    /// </summary>
    public override void CollectColumnNames()
    {
      WorkingDirectory.CollectColumnNames(RefColumnNames);
      // Column names come from the argument template, where columns are written in angle brackets
      // to be filled per row.
      CollectColumnNames(Arguments);
    }

    /// <summary>
    /// Reads the properties of the transformation from an XML element.
    /// </summary>
    /// <param name="data">The XML element.</param>
    public override void ReadOverride(XElement data) 
    {
      ProgramPath.Read(data.Element(Elem.ExeFile));
      WorkingDirectory.Read(data.Element(Elem.WorkingDirectory));
      Arguments = data.GetXAttributeValue(Att.Arguments, true);
      // A missing attribute reads as true, the same as the constructor default.
      HaltIfExitCodeIsNotZero = data.GetXAttributeBoolValue(Att.HaltIfNotZero, true);
    }

    /// <summary>
    /// Reads the references of the transformation from an XML element.
    /// </summary>
    /// <param name="data">The XML element.</param>
    /// <param name="proj">The project.</param>
    public override void ReadReferences(XElement data, Project proj)
    {
    }

    /// <summary>
    /// Saves the transformation as an XML element of the project file.
    /// </summary>
    /// <param name="name">The name of the XML element.</param>
    /// <returns>The XML element.</returns>
    public override XElement Save(string name)
    {
      var res = base.Save(name);
      res.Add(ProgramPath.Save(Elem.ExeFile));
      res.Add(WorkingDirectory.Save(Elem.WorkingDirectory));
      // Empty arguments are not written.
      res.AddStringAttributeIfNotEmpty(Att.Arguments, Arguments);
      res.Add(new XAttribute(Att.HaltIfNotZero, HaltIfExitCodeIsNotZero));
      return res;
    }

    /// <summary>
    /// Deep clones this instance of the transformation.
    /// </summary>
    /// <returns>The clone of this instance.</returns>
    public override TransformationBase Clone()
    {
      return new IterateProgramTransformation 
      { 
        ProgramPath = ProgramPath.Clone(), 
        WorkingDirectory = WorkingDirectory.Clone(), 
        Arguments = Arguments, 
        HaltIfExitCodeIsNotZero = HaltIfExitCodeIsNotZero 
      };
    }

    /// <summary>
    /// Generates the documentation item for this transformation.
    /// </summary>
    /// <param name="step">The step item to populate.</param>
    public override void GenerateDocumentation(Step step) 
    {
      string text;
      // Also treats a path that prints as the not-specified text as missing, so the simple wording
      // is used.
      if (string.IsNullOrWhiteSpace(ProgramPath.Value) || ProgramPath.ToString(true) == Resources.NotSpecified)
			{
        text = Resources.IterateProgramSimple;
			}
			else 
			{
        text = Resources.IterateProgramLaunch;
        // Adds a lead-in before the path so the reader knows a parameter's value is meant rather
        // than a literal path.
        if (ProgramPath.Type == TypifiedPathType.Parameter) 
        {
          text += Resources.TheValueOf;
        }
        text += ProgramPath.ToString(false);
			}
      step.Description.AddText(text);
			if (!string.IsNullOrWhiteSpace(WorkingDirectory.Value)) 
			{
        step.Description.AddText(Resources.SpecifingWorkingDirectory);
        step.Description.AddExpression(WorkingDirectory.Value, WorkingDirectory.Type == TypifiedExpressionType.Constant);
			}
      step.Description.AddText(Resources.Dot);
      if (!string.IsNullOrWhiteSpace(Arguments)) 
      {
        step.Description.AddText(Resources.WithTheFollowingCommandLine);
        step.AddParagraph(new ExpressionText(Arguments, false));
      }
		  if (HaltIfExitCodeIsNotZero)
		  {
        step.AddParagraph(Resources.HaltIfExitCodeIsNotZero);
      }
		}

    #endregion
  }
}
