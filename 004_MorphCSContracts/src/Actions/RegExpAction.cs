/*
 * Holds the settings of a transform step that searches one input column with a regular expression
 * and writes the matches into a new column. The same settings drive validation, the short
 * description, parameter and column collection, XML persistence, cloning and generated
 * documentation. Some settings only matter in certain modes: capture mode is written and read only
 * when Mode is AllMatches, and the default value is validated, collected, written and read only
 * when ValueNotFoundOption is UseDefault. Save and ReadOverride apply the same conditions so that
 * a saved step reloads to the same state, while Clone copies every field whatever the mode.
 */
using System;
using System.Xml.Linq;
using System.Text.RegularExpressions;

using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action for adding new columns by using regular expression pattern matching.
    /// </summary>
    [DisplayName("Regular expression")]
    [HelpTopic("regexp")]
    [MiniHelp("Create a new column with regular expression matches.")]
    [ActionCategory("Transform", new string[] { "Advanced" })]
    [ActionCapability(ActionCapability.RegularExpression)]
    public class RegExpAction : ActionBase, IActionWithInitializableColumn
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RegExpAction()
            : base(1, 1)
        {
        }

        #endregion | Constructors |

        #region Public properties

        /// <summary>
        /// Gets or sets the column to be searched for matches.
        /// </summary>
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        /// <summary>
        /// Gets or sets the regular expression to be used for searching the matches.
        /// </summary>
        public TypifiedText RegExp
        {
            get { return this.regExp; }
            set { this.regExp = value; }
        }

        /// <summary>
        /// Gets or sets the flag whether the regular expression is to be matched case-insensitively.
        /// </summary>
        public bool IsCaseInsensitive
        {
            get { return this.isCaseInsensitive; }
            set { this.isCaseInsensitive = value; }
        }

        /// <summary>
        /// Gets or sets the name for the new column for the matches.
        /// </summary>
        public string NewColumnName
        {
            get { return this.newColumnName; }
            set { this.newColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the regular expression matching mode (finding first vs. all mathces).
        /// </summary>
        public RegExpMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        /// <summary>
        /// Gets or sets the capture mode (matches vs groups).
        /// </summary>
        public RegExpCaptureMode CaptureMode
        {
            get { return this.captureMode; }
            set { this.captureMode = value; }
        }

        /// <summary>
        /// Gets or sets the action to take when a match is not found.
        /// </summary>
        public NoMatchOption ValueNotFoundOption
        {
            get { return this.valueNotFoundOption; }
            set { this.valueNotFoundOption = value; }
        }

        /// <summary>
        /// Gets or sets the default value of the matching column, if a corresponding match is NOT found.
        /// </summary>
        public TypifiedExpression DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }

        #endregion | Public properties |

        #region IActionWithInitializableColumn implementation

		// Fills in the searched column only when none is set yet, so a column offered by the
		// caller never replaces one the user already chose; null and the empty string both count
		// as unset.
		public void InitializeColumnName(string columnName)
		{
			if (string.IsNullOrEmpty(this.ColumnName))
				this.ColumnName = columnName;
		}

		#endregion | IActionWithInitializableColumn implementation |
		
		#region Public methods

		#region ActionBase overrides
		
		// Adds every problem to res instead of throwing, and runs all checks, so several errors
		// can be reported together. Both column names are required, and the regex is validated
		// against the module parameters and the first input.
		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(
				res,
				this.ColumnName,
				DisplayStrings.PropertyColumnName,
				false);

			ValidationUtil.ValidateRequiredStringProperty(
				res,
				this.NewColumnName,
				DisplayStrings.PropertyNewColumnName,
				false);

			this.RegExp.ValidateProperties(
				res,
				DisplayStrings.PropertyRegularExpression,
				true,
				Module.Parameters,
				this.FirstInput);

			// The default value is only checked when it will actually be used; with KeepOriginal
			// or MakeEmpty, an incomplete default produces no error.
			if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
			{
				this.DefaultValue.ValidateProperties(
					res,
					DisplayStrings.PropertyDefaultValue,
					true);
			}

			// Check that the columns exists in the canonical input
			// (if we know it!)
			if (this.IsFirstInputCalculated)
				ValidationUtil.ValidateColumnExistence(
					res, 
					this.FirstInput.Dataset, 
					this.ColumnName);
		}

		/// <summary>
		/// Gets the description of what the object does.
		/// </summary>
		public override string Description
		{
			get
			{
				// Returns null rather than a half-built sentence while any property is invalid, so
				// callers must be ready for a null description.
				if (!this.ArePropertiesValid)
					return null;

				// Joins fixed display strings with the source column and the new column, each
				// formatted by ContractsUtil.ColumnName.
				string desc = DisplayStrings.KeepAddColumn +
					ContractsUtil.ColumnName(this.ColumnName) +
					DisplayStrings.WithRegularExpressionPatternMatches +
					ContractsUtil.ColumnName(this.NewColumnName);

				return desc;
			}
		}

		#endregion | ActionBase overrides |

		#region IStepObject implementation

		public override void CollectParameterNames()
		{
			// Mirrors validation: parameters inside the default value count as references only
			// under UseDefault, so an unused default adds no parameter dependency.
			this.RegExp.CollectParameterNames(this.RefParameterNames);

			if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
				this.DefaultValue.CollectParameterNames(this.RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// Registers the column references found in the regex text, then both the searched
			// column and the new column name.
			this.RegExp.CollectColumnNames(this.RefColumnNames);

			this.CollectColumnNames(new string[] { this.ColumnName, this.NewColumnName });
		}

		#endregion

        #region Save & Load

        // Reads the attributes that Save writes. When an attribute is missing, the case flag falls
        // back to false, Mode to FirstMatch and the no-match option to KeepOriginal. Order
        // matters: Mode must be read before CaptureMode and ValueNotFoundOption before
        // DefaultValue, because those reads depend on them. When a condition is false, the skipped
        // field keeps its current value, which starts as MatchesOnly or a constant expression.
        public override void ReadOverride(XElement data)
        {
            this.ColumnName = XmlUtil.GetXAttributeValue(data, XmlConstants.AttributeColumnName, true, false);

            // RegExp
            this.RegExp.Read(data.Element(XmlConstants.ElementValue));

            // Is Case Insensitive
            this.IsCaseInsensitive = XmlUtil.GetXAttributeBoolValue(data, XmlConstants.AttributeIsCaseInsensitive, false);

            // New column name
            this.NewColumnName = XmlUtil.GetXAttributeValue(data, XmlConstants.AttributeNewColumnName, true, false);

            // Matching mode
            this.Mode = XmlUtil.GetXAttributeEnumValue<RegExpMode>(data, XmlConstants.AttributeMode, RegExpMode.FirstMatch);

            // Capture mode
            if (this.Mode == RegExpMode.AllMatches)
            {
                this.CaptureMode = XmlUtil.GetXAttributeEnumValue<RegExpCaptureMode>(
                    data, XmlConstants.AttributeCaptureMode, RegExpCaptureMode.MatchesOnly);
            }

            // NoMatchOption
            this.ValueNotFoundOption = XmlUtil.GetXAttributeEnumValue<NoMatchOption>(
                data, XmlConstants.AttributeValueNotFoundOption, NoMatchOption.KeepOriginal);

            // Default
            if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
                this.DefaultValue.Read(data.Element(XmlConstants.ElementDefaultValue));
        }

        // Starts from the base element and adds this action's attributes and child elements. Empty
        // column names are left out, and capture mode and default value are written only in the
        // modes in which ReadOverride reads them back.
        public override XElement Save(string name)
        {
            XElement root = base.Save(name);

            XmlUtil.AddStringAttributeIfNotEmpty(root, XmlConstants.AttributeColumnName, this.ColumnName, false);

            // RegeExp
            root.Add(this.RegExp.Save(XmlConstants.ElementValue));

            // IsCaseInsensitive
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeIsCaseInsensitive, this.IsCaseInsensitive));

            // New column name
            XmlUtil.AddStringAttributeIfNotEmpty(root, XmlConstants.AttributeNewColumnName, this.NewColumnName, false);

            // Matching mode
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeMode, this.Mode));

            // Capture mode
            if (this.Mode == RegExpMode.AllMatches)
                root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeCaptureMode, this.CaptureMode));

            // NoMatchOption
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeValueNotFoundOption, this.ValueNotFoundOption));

            // Default value
            if (this.ValueNotFoundOption == NoMatchOption.UseDefault)
                root.Add(this.DefaultValue.Save(XmlConstants.ElementDefaultValue));

            return root;
        }

        #endregion

        public override ActionBase Clone()
        {
            // The base Clone<T> creates the copy. The regex and the default value are then cloned
            // through their own Clone methods instead of being assigned by reference, while
            // strings, flags and enums are plain assignments.
            RegExpAction clone = this.Clone<RegExpAction>();

            clone.ColumnName = this.ColumnName;
            clone.RegExp = this.RegExp.Clone();
            clone.IsCaseInsensitive = this.IsCaseInsensitive;
            clone.NewColumnName = this.NewColumnName;
            clone.Mode = this.Mode;
            clone.CaptureMode = this.CaptureMode;
            clone.ValueNotFoundOption = this.ValueNotFoundOption;
            clone.DefaultValue = this.DefaultValue.Clone();

            return clone;
        }

        #region Wiki documentation

        // Builds the step documentation as a sequence of paragraphs: a sentence naming the new
        // column, first-or-all matching and the source column; then the regex itself; an optional
        // note on case-insensitivity; the capture behaviour; and finally what happens when nothing
        // matches.
        public override void GenerateDocumentation(
			Step step, 
			Appendices appendices, 
			DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
          // Original P1
            step.Description.AddText(
				DisplayStrings.DescriptionRegExpAction1 +
				ContractsUtil.ColumnName(this.NewColumnName) +
				DisplayStrings.DescriptionRegExpAction2 +
                (this.Mode == RegExpMode.FirstMatch ? 
					DisplayStrings.SearchFirstMatch : DisplayStrings.SearchAllMatches) +
				DisplayStrings.DescriptionRegExpAction3 +
				ContractsUtil.ColumnName(this.ColumnName) +
				DisplayStrings.DescriptionRegExpAction4);

			// Regex (P2)
			step.AddParagraph(new ExpressionText(this.RegExp.Value, false));

			// Description (optional P3)
            if (this.IsCaseInsensitive)
                step.AddParagraph(DisplayStrings.MatchingIsCaseInsensitive);
			
			// Original P2
            if (this.Mode == RegExpMode.FirstMatch)
                step.AddParagraph(DisplayStrings.FirstMatchInColumn);
            else
            {
                // Maps each capture mode to its phrase. Any value other than MatchesOnly,
                // GroupsOnly and MatchesAndGroups falls through to the prefixed-expressions
                // phrase.
                string captureMode =
                    this.CaptureMode == RegExpCaptureMode.MatchesOnly ? DisplayStrings.CapturedExpressionsOnly : (
                        this.CaptureMode == RegExpCaptureMode.GroupsOnly ? DisplayStrings.CapturedGroupsOnly : (
                        this.CaptureMode == RegExpCaptureMode.MatchesAndGroups ? DisplayStrings.CapturedExpressionsAndGroups : DisplayStrings.CapturedExpressionsPrefixed));
	            step.AddParagraph(captureMode + DisplayStrings.FromAllMatchesInColumn);
            }

			// Original P3
			var p3 = step.AddParagraph();
			p3.AddText(DisplayStrings.WhenNoMatchFound);

            // Any option other than KeepOriginal and MakeEmpty is documented as UseDefault. In
            // that case the default expression gets its own paragraph, flagged by whether its type
            // is Constant.
            if (this.ValueNotFoundOption == NoMatchOption.KeepOriginal)
                p3.AddText(DisplayStrings.NoMatchFoundKeepOriginal);
            else if (this.ValueNotFoundOption == NoMatchOption.MakeEmpty)
                p3.AddText(DisplayStrings.NoMatchFoundMakeEmpty);
            else
			{
				p3.AddText(DisplayStrings.NoMatchFoundUseDefault);
				step.AddParagraph(new ExpressionText(this.DefaultValue.Value, 
					this.DefaultValue.Type == TypifiedExpressionType.Constant));
			}
        }

        #endregion | Wiki documentation |

        #endregion | Public methods |

        #region Private variables

        // These initializers define a new action: empty column names, a plain-text regex,
        // case-sensitive matching, first match only, matches-only capture, keep the original value
        // on no match, and a constant default.
        private string columnName = String.Empty;
        private TypifiedText regExp = new TypifiedText(TypifiedTextType.Text);
        private bool isCaseInsensitive = false;
        private string newColumnName = String.Empty;
        private RegExpMode mode = RegExpMode.FirstMatch;
        private RegExpCaptureMode captureMode = RegExpCaptureMode.MatchesOnly;
        private NoMatchOption valueNotFoundOption = NoMatchOption.KeepOriginal;
        private TypifiedExpression defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);

        #endregion | Private variables |
    }
}
