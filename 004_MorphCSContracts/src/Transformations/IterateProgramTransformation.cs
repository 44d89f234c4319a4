namespace Morph.CSContracts.Transformations {
	using System;
	using System.Xml.Linq;
	using FSContracts;
	using Util;
	using Errors;
	using Attributes;
	using Documentation;

	/// <summary>Run an external application once per each line in table.</summary>
	/// <seealso cref="ActionBase" />
	[DisplayName("Iterate program")][HelpTopic("iterateprogram")][MiniHelp("Run an external application once per each line in table.")][ActionCategory("Workflow", new String[]{"External"})]
	public class IterateProgramTransformation : ActionBase {

		private TypifiedPath programPath = new TypifiedPath();
		private TypifiedExpression workingDirectory = new TypifiedExpression(TypifiedExpressionType.Constant);
		private string arguments = string.Empty;
		private bool haltIfExitCodeIsNotZero = true;

		/// <summary>Initializes a new instance of the <see cref="IterateProgramTransformation"/> class.</summary>
		public IterateProgramTransformation() : base(1, 1) {
		}

		/// <summary>Gets or sets the path to executable.</summary>
		/// <value>The path to executable.</value>
		public TypifiedPath ProgramPath {
			get { return programPath; }
			set { programPath = value; }
		}

		/// <summary>Gets or sets the working directory.</summary>
		/// <value>The working directory.</value>
		public TypifiedExpression WorkingDirectory {
			get { return workingDirectory; }
			set { workingDirectory = value; }
		}

		/// <summary>Gets or sets the arguments.</summary>
		/// <value>The arguments.</value>
		public string Arguments {
			get { return arguments; }
			set { arguments = value; }
		}

		/// <summary>Gets or sets a value indicating whether to halt if exit code is not zero.</summary>
		/// <value><c>true</c> if halt if exit code is not zero; otherwise, <c>false</c>.</value>
		public bool HaltIfExitCodeIsNotZero {
			get { return haltIfExitCodeIsNotZero; }
			set { haltIfExitCodeIsNotZero = value; }
		}

		/// <summary>Validates the properties of this transformation.</summary>
		/// <param name="res">The result of validation. This is an output parameter.</param>
		protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res) {
			// Only the program path is checked against the project parameters; the working
			// directory is validated without them.
			ProgramPath.ValidateProperties(res, Resources.Labels.ExecutablePath, parameters: proj.Parameters);
			WorkingDirectory.ValidateProperties(res, Resources.Labels.WorkingDirectory);
		}

		/// <summary>Gets the human-readable description of this transformation.</summary>
		/// <value>The description.</value>
		public override string Description {
			get {
				if (ArePropertiesValid) {
					// Checked before the type so an unset path reads as not set rather than as an
					// empty path or parameter name.
					if (String.IsNullOrWhiteSpace(ProgramPath.Value)) {
						return Resources.Labels.NotSet;
					} else {
						return Resources.Labels.Launch + (ProgramPath.Type == TypifiedPathType.Path
							? ProgramPath.ToString(true)
							: ContractsUtil.ParameterName(ProgramPath.Value));
					}				
				} else {
					return null;
				}
			}
		}

		/// <summary>Gets a value indicating whether this action causes side effects.</summary>
		/// <value><c>true</c> if this action causes side effects; otherwise, <c>false</c>.</value>
		public override bool CausesSideEffects {
			get {
				// A known input with zero rows means no program run at all, so the step only
				// counts as causing side effects when the input is unknown or has rows, and is not
				// skipped.
				return (FirstInput == null || FirstInput.Dataset == null || FirstInput.Dataset.Length != 0) && !IsSkipped;
			}
		}

		/// <summary>Collects parameter names being explicitly accessed by this transformation.</summary>
		public override void CollectParameterNames() {
			// Arguments can hold parameter references, which are parsed out of the free text.
			CollectParameterNames(Morph.FSContracts.Syntax.CollectParamNames(Arguments));
			ProgramPath.CollectParameterNames(RefParameterNames);
			WorkingDirectory.CollectParameterNames(RefParameterNames);
		}

		/// <summary>Collects column names being explicitly accessed by this transformation.</summary>
		public override void CollectColumnNames() {
			WorkingDirectory.CollectColumnNames(RefColumnNames);
			// Arguments are also scanned for column references, since each run takes values from
			// the current row.
			CollectColumnNames(Arguments);
		}

		/// <summary>Reads this instance from the specified XML element.</summary>
		/// <param name="data">The XML element to read the object from.</param>
		public override void ReadOverride(XElement data) {
			ProgramPath.Read(data.Element("pp2"));
			WorkingDirectory.Read(data.Element("wd"));
			Arguments = XmlUtil.GetXAttributeValue(data, "arguments", true, false);
			// A missing attribute means halting stays on, the same as the field's default.
			HaltIfExitCodeIsNotZero = XmlUtil.GetXAttributeBoolValue(data, "haltifzeroexitcode", true);
		}

		/// <summary>Saves this object to an XML element.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XML element representing this object.</returns>
		public override XElement Save(string name) {
			XElement result = base.Save(name);
			result.Add(ProgramPath.Save("pp2"));
			result.Add(WorkingDirectory.Save("wd"));
			XmlUtil.AddStringAttributeIfNotEmpty(result, "arguments", Arguments, false);
			// Despite the attribute name, it stores whether to halt on a non-zero exit code;
			// renaming it would break reading existing files.
			result.Add(new XAttribute("haltifzeroexitcode", HaltIfExitCodeIsNotZero));
			return result;
		}

		/// <summary>Generates a documentation step for this action.</summary>
		/// <param name="step">The step to which the action steps are to be documented.</param>
		/// <param name="appendices">The appendices used to hold additional information needed for documentation.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices) {
			string t;
			// "?" is treated the same as an empty path, so both produce the not-set wording.
			if (String.IsNullOrWhiteSpace(ProgramPath.Value) || ProgramPath.ToString(true) == "?") {
				t = Resources.Labels.LaunchExternalProgramNotSet;
			} else {
				t = Resources.Labels.Launch;
				if (ProgramPath.Type == TypifiedPathType.Parameter) {
					t += Resources.Labels.ExecutablePathInParameter;
				}
				t += ProgramPath.ToString(false);
			}
			step.Description.AddText(t);
			if (!String.IsNullOrWhiteSpace(WorkingDirectory.Value)) {
				step.Description.AddText(Resources.Labels.WithWorkingDirectory);
				step.Description.AddExpression(
					WorkingDirectory.Value,
					WorkingDirectory.Type == TypifiedExpressionType.Constant);
			}
			step.Description.AddText(Resources.Labels.FromExecutable);
			if (!String.IsNullOrWhiteSpace(Arguments))
			{
				step.Description.AddText(Resources.Labels.ThatPassesTheFollowingArguments);
				step.AddParagraph(new ExpressionText(this.Arguments));
			}
			if (HaltIfExitCodeIsNotZero) step.AddParagraph(Resources.Labels.HaltProcessingIfExitCodeIsNotZero);
		}
	}
}
