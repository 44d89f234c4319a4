using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
	/// <summary>
	/// This class represents a transformation action that creates a new column with regular expression matches.
	/// </summary>
	[ActionCategory("Transform", "Advanced"), DisplayName("Regular expression"), MiniHelp("Create a new column with regular expression matches"), HelpTopic("regexp")]
	public class RegExpTransformation : ActionBase
	{
		/// <summary>
		/// Empty until set or read from XML; validation reports it as missing rather than failing
		/// on null.
		/// </summary>
		private string mColumnName = String.Empty;
		/// <summary>
		/// Holds the pattern text; validated against the project parameters so a parameter
		/// reference inside it is resolved.
		/// </summary>
		private TypifiedText mRegExp = new TypifiedText(TypifiedTextType.Text);
		private bool mIsCaseInsensitive = false;
		private string mNewColumnName = String.Empty;
		private RegExpMode mMode = RegExpMode.FirstMatch;
		private RegExpCaptureMode mCaptureMode = RegExpCaptureMode.MatchesOnly;
		private NoMatchOption mValueNotFoundOption = NoMatchOption.KeepOriginal;
		/// <summary>
		/// Only read, saved, validated and scanned for parameters when ValueNotFoundOption is
		/// UseDefault.
		/// </summary>
		private TypifiedExpression mDefaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
		
		/// <summary>
		/// Initializes a new instance of RegExpTransformation.
		/// </summary>
		public RegExpTransformation()
			: base(1, 1)
		{
		}

		/// <summary>
		/// Gets or sets the name of the column to perform regular expression matching on.
		/// </summary>
		public string ColumnName
		{
			get { return mColumnName; }
			set { mColumnName = value; }
		}

		/// <summary>
		/// Gets or sets the typified regular expression.
		/// </summary>
		public TypifiedText RegExp
		{
			get { return mRegExp; }
			set { mRegExp = value; }
		}

		/// <summary>
		/// Gets or sets indicator to ignore case when performing regular expression matching.
		/// </summary>
		public bool IsCaseInsensitive
		{
			get { return mIsCaseInsensitive; }
			set { mIsCaseInsensitive = value; }
		}

		/// <summary>
		/// Gets or sets the name of the output column name.
		/// </summary>
		public string NewColumnName
		{
			get { return mNewColumnName; }
			set { mNewColumnName = value; }
		}

		/// <summary>
		/// Gets or sets the regular expression processing mode, which states whether to produce first match only or all matches.
		/// </summary>
		public RegExpMode Mode
		{
			get { return mMode; }
			set { mMode = value; }
		}

		/// <summary>
		/// Gets or sets the regular expression capture mode that indicates what to produce if all matches are requested.
		/// </summary>
		public RegExpCaptureMode CaptureMode
		{
			get { return mCaptureMode; }
			set { mCaptureMode = value; }
		}

		/// <summary>
		/// Gets or sets the option what to do if no matches are found.
		/// </summary>
		public NoMatchOption ValueNotFoundOption
		{
			get { return mValueNotFoundOption; }
			set { mValueNotFoundOption = value; }
		}

		/// <summary>
		/// Gets or sets the typified expression that specifies default value in case no matches are found.
		/// </summary>
		public TypifiedExpression DefaultValue
		{
			get { return mDefaultValue; }
			set { mDefaultValue = value; }
		}

		/// <summary>
		/// When overridden in derived classes, validates action properties.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Collection of error message strings.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "Column name");
			ValidationUtil.ValidateRequiredStringProperty(res, this.NewColumnName, "New column name");
			// Parameters are passed so a pattern that refers to project parameters is checked
			// against the ones defined in the project.
			this.RegExp.ValidateProperties(res, "Regular Expression", true, proj.Parameters);
			// The default value is checked only when it will be used, so a stale or empty default
			// under another option raises no error.
			if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
				this.DefaultValue.ValidateProperties(res, "Default value when no matches found", true);

			// The source column can only be checked once the input dataset has been calculated;
			// before that only the settings themselves are validated.
			if (IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnExistence(res, this.FirstInput.Dataset, this.ColumnName);
			}
		}

		/// <summary>
		/// When overridden in derived classes, gets human-readable description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				// A null description signals invalid settings to callers, so the text is only
				// built from names that have passed validation.
				if (this.ArePropertiesValid)
					return "Apply regular expression to column " + ContractsUtil.ColumnName(ColumnName) + " and create new column " + ContractsUtil.ColumnName(NewColumnName) + ".";
				else
					return null;
			}
		}

		/// <summary>
		/// Collects names of all parameters used in the action and surrounding objects into parameter names collection.
		/// </summary>
		public override void CollectParameterNames()
		{
			this.RegExp.CollectParameterNames(RefParameterNames);
			// Parameters named in an unused default value are not collected, matching what Save
			// writes.
			if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
				this.DefaultValue.CollectParameterNames(RefParameterNames);
		}

		/// <summary>
		/// Collects names of all columns used in the action into column names collection.
		/// </summary>
		public override void CollectColumnNames()
		{
			// Both the source and the output column count as used, so renaming either elsewhere
			// keeps this step in view.
			CollectColumnNames(new string[] { this.ColumnName, this.NewColumnName });
		}

		#region Xml serialization routines

		/// <summary>
		/// Initializes the object from an Xml node.
		/// </summary>
		/// <param name="data">The Xml node containing object data.</param>
		public override void ReadOverride(XElement data)
		{
			this.ColumnName = XmlUtil.GetXAttributeValue(data, "col");
			this.RegExp.Read(data.Element("regexp"));
			this.IsCaseInsensitive = XmlUtil.GetXAttributeBoolValue(data, "casecond");
			this.NewColumnName = XmlUtil.GetXAttributeValue(data, "newcol");
			// A missing attribute reads as FirstMatch, the same as the field default.
			this.Mode = XmlUtil.GetXAttributeEnumValue<RegExpMode>(data, "opmode", RegExpMode.FirstMatch);
			// Capture mode is only stored for AllMatches; in FirstMatch mode the current
			// CaptureMode is kept unchanged.
			if (this.Mode == RegExpMode.AllMatches)
				this.CaptureMode = XmlUtil.GetXAttributeEnumValue<RegExpCaptureMode>(data, "opaccuracy", RegExpCaptureMode.MatchesOnly);
			this.ValueNotFoundOption = XmlUtil.GetXAttributeEnumValue<NoMatchOption>(data, "opnone", NoMatchOption.KeepOriginal);
			// The "nonevalue" element is only present when UseDefault was saved, so it is read
			// under the same condition.
			if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
				this.DefaultValue.Read(data.Element("nonevalue"));
		}

		/// <summary>
		/// Serializes the object to an Xml node.
		/// </summary>
		/// <param name="name">The name of the Xml node to serialize data into.</param>
		/// <returns>The Xml node containing object data.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			// An empty column name writes no attribute, and reading it back yields whatever
			// GetXAttributeValue returns for a missing attribute.
			XmlUtil.AddStringAttributeIfNotEmpty(res, "col", this.ColumnName);
			res.Add(this.RegExp.Save("regexp"),
                new XAttribute("casecond", this.IsCaseInsensitive));
            XmlUtil.AddStringAttributeIfNotEmpty(res, "newcol", this.NewColumnName);
			res.Add(new XAttribute("opmode", this.Mode));
			// This condition mirrors ReadOverride; changing one side without the other loses the
			// capture mode on a round trip.
			if (this.Mode == RegExpMode.AllMatches)
				res.Add(new XAttribute("opaccuracy", this.CaptureMode));
			res.Add(new XAttribute("opnone", this.ValueNotFoundOption));
			// Must match the condition in ReadOverride so the element is written exactly when it
			// will be read.
			if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
				res.Add(this.DefaultValue.Save("nonevalue"));
			return res;
		}

		#endregion
		
		/// <summary>
		/// Generates documentation for the action.
		/// </summary>
		/// <param name="step">The documentation step that represents the action.</param>
		/// <param name="appendices">Collection of Xml documentation appendices referenced by documentation step.</param>
		public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices)
		{
			Documentation.Paragraph par = step.Description;
			par.AddText("Apply regular expression used in ");
			par.AddColumnName(this.NewColumnName);
			// FirstMatch documents as "search"; every other mode documents as "matches".
			par.AddText(" " + (this.Mode == RegExpMode.FirstMatch ? "search" : "matches") + " in column ");
			par.AddColumnName(this.ColumnName);
			par.AddText(" and create new column with values extracted from regular expression capture groups.");

			step.AddParagraph(new ExpressionText(this.RegExp.Value));
			if (this.IsCaseInsensitive)
				step.AddParagraph("This regular expression is evaluated in case-insensitive mode.");

			string stepText;
			if (this.Mode == RegExpMode.FirstMatch)
			{
				stepText = "Output results of searching only first match using this regular expression in input values.";
				step.AddParagraph(stepText);
			}
			else
			{
				switch (this.CaptureMode)
				{
					case RegExpCaptureMode.MatchesOnly:
						stepText = "Output all matches of this regular expression in input values without taking capture groups into account.";
						break;
					case RegExpCaptureMode.GroupsOnly:
						stepText = "Output values of regular expression capture groups repeadedly for each match of this regular expression in input value.";
						break;
					case RegExpCaptureMode.MatchesAndGroups:
						stepText = "Output values of regular expression capture groups repeadedly for each match of this regular expression in input value, including matching values.";
						break;
					// Unknown capture modes fall back to the GroupsOnly wording.
					default:
						stepText = "Output values of regular expression capture groups repeadedly for each match of this regular expression in input value.";
						break;
				}
				// All-matches modes can emit several values per input value, which is why extra
				// rows are mentioned.
				var matchesStep = step.AddParagraph(stepText + " This can lead to added rows.");
			}

			var outputStep = step.AddParagraph();
			outputStep.AddText("If no matches of this regular expression are found ");
			// An option outside the three listed leaves the sentence unfinished.
			switch (this.ValueNotFoundOption)
			{
				case NoMatchOption.KeepOriginal:
					outputStep.AddText("output the original value of the column.");
					break;
				case NoMatchOption.MakeEmpty:
					outputStep.AddText("output NULL in the new column.");
					break;
				case NoMatchOption.UseDefault:
					outputStep.AddText("output following value in the new column:");
					// The second argument marks a Constant default so it is presented as a literal
					// rather than an expression.
					step.AddParagraph(new ExpressionText(this.DefaultValue.Value, this.DefaultValue.Type == TypifiedExpressionType.Constant));
					break;
			}
		}
	}
}
