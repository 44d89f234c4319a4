/*
 * Holds the settings of a text-cleaning step with one input and one output. The settings are flags
 * for each kind of cleanup, two modes for tabs and line breaks, and a choice between all columns
 * and a chosen column list. The settings are validated against the first input's columns and
 * turned into a short description and into documentation text. They are written to and read back
 * from XML attributes and copied by Clone. The column list matters only when SanitizeAllColumns is
 * false, and only then is it validated, saved and read. The cleanup itself is not performed in
 * this class.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Sanitize text")]
	[HelpTopic("sanitize")]
	[MiniHelp("Remove hidden system characters, extra spaces, and line breaks.")]
	[ActionCategory("Transform", "Advanced")]
	[ActionCapability(ActionCapability.CleanseData)]
	[ActionCapability(ActionCapability.SanitizeText)]
	public class SanitizeAction : ActionBase
	{
		/// <summary>
		/// Every boolean option starts true, so a new step applies every cleanup to all columns.
		/// The tabsMode and lineBreaksMode fields start at the default value of SanitizeMode.
		/// </summary>
		private bool removeSystemCharacters = true;
		private SanitizeMode tabsMode;
		private SanitizeMode lineBreaksMode;
		private bool removeAsciiFeFf = true;
		private bool trimLeadingSpaces = true;
		private bool trimTrailingSpaces = true;
		private bool removeRepeatingSpaces = true;
		private bool removeXmlHtmlTags = true;
		private bool sanitizeAllColumns = true;
		/// <summary>
		/// Used only when sanitizeAllColumns is false. Clone gives the copy its own cloned list, so
		/// edits to one step's list do not reach the other step.
		/// </summary>
		private StringCollection columns = new StringCollection();

		public SanitizeAction()
			: base(1, 1)
		{
			IsEdited = true;
		}

		/// <summary>
		/// With reset true, the six boolean cleanup flags set true by the field initializers are
		/// turned off. The two modes keep their starting values, and sanitizeAllColumns stays true.
		/// </summary>
		public SanitizeAction(bool reset)
			: this()
		{
			if (reset)
			{
				this.RemoveSystemCharacters = false;
				this.RemoveAsciiFeFf = false;
				this.TrimLeadingSpaces = false;
				this.TrimTrailingSpaces = false;
				this.RemoveRepeatingSpaces = false;
				this.RemoveXmlHtmlTags = false;
			}
		}

		public bool RemoveSystemCharacters
		{
			get { return removeSystemCharacters; }
			set { removeSystemCharacters = value; }
		}

		public SanitizeMode TabsMode
		{
			get { return tabsMode; }
			set { tabsMode = value; }
		}

		public SanitizeMode LineBreaksMode
		{
			get { return lineBreaksMode; }
			set { lineBreaksMode = value; }
		}

		public bool RemoveAsciiFeFf
		{
			get { return removeAsciiFeFf; }
			set { removeAsciiFeFf = value; }
		}

		public bool TrimLeadingSpaces
		{
			get { return trimLeadingSpaces; }
			set { trimLeadingSpaces = value; }
		}

		public bool TrimTrailingSpaces
		{
			get { return trimTrailingSpaces; }
			set { trimTrailingSpaces = value; }
		}

		public bool RemoveRepeatingSpaces
		{
			get { return removeRepeatingSpaces; }
			set { removeRepeatingSpaces = value; }
		}

		public bool RemoveXmlHtmlTags
		{
			get { return removeXmlHtmlTags; }
			set { removeXmlHtmlTags = value; }
		}

		public bool SanitizeAllColumns
		{
			get { return sanitizeAllColumns; }
			set { sanitizeAllColumns = value; }
		}

		public StringCollection Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		/// <summary>
		/// These checks apply only in column-list mode. An empty list is reported as an error.
		/// Column existence is checked only after the first input has been calculated, so an
		/// uncalculated input produces no missing-column errors.
		/// </summary>
		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			if (!SanitizeAllColumns)
			{
				if (!Columns.Any())
					res.Add(ErrorMessages.NoAnyColumns);

				if (this.IsFirstInputCalculated)
					ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.Columns);
			}
		}

		public override string Description
		{
			get
			{
				// Returns null while the properties are invalid. Otherwise it chooses the wording
				// by column count: one name, two names joined by "and", or the first two names
				// plus a count of the rest. For example, five columns give "... and 3 other".
				if (this.ArePropertiesValid)
				{
					if (this.SanitizeAllColumns)
						return "Sanitize all columns in the data table";
					else
					{
						if (this.Columns.Count == 1)
							return "Sanitize values in columns " + Columns[0].ColumnName();
						else if (this.Columns.Count == 2)
							return "Sanitize values in columns " + Columns[0].ColumnName() + " and " + Columns[1].ColumnName();
						else
							return $"Sanitize values in columns {Columns[0].ColumnName()}, {Columns[1].ColumnName()} and {Columns.Count - 2} other";
					}
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Only the explicit column list adds column references. In all-columns mode nothing is
		/// collected.
		/// </summary>
		public override void CollectColumnNames()
		{
			if (!SanitizeAllColumns)
				CollectColumnNames(this.Columns);
		}

		/// <summary>
		/// Missing attributes fall back to the same values the field initializers use: true for
		/// every flag and for all-columns mode, and DoNothing for both modes. The Columns element
		/// is read only in column-list mode, matching Save, which writes it only then.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			this.RemoveSystemCharacters = data.GetXAttributeBoolValue("RemoveSystemCharacters", true);
			this.TabsMode = data.GetXAttributeEnumValue<SanitizeMode>("TabsMode", SanitizeMode.DoNothing);
			this.LineBreaksMode = data.GetXAttributeEnumValue<SanitizeMode>("LineBreaksMode", SanitizeMode.DoNothing);
			this.RemoveAsciiFeFf = data.GetXAttributeBoolValue("RemoveAsciiFeFf", true);
			this.TrimLeadingSpaces = data.GetXAttributeBoolValue("TrimLeadingSpaces", true);
			this.TrimTrailingSpaces = data.GetXAttributeBoolValue("TrimTrailingSpaces", true);
			this.RemoveRepeatingSpaces = data.GetXAttributeBoolValue("RemoveRepeatingSpaces", true);
			this.RemoveXmlHtmlTags = data.GetXAttributeBoolValue("RemoveXmlHtmlTags", true);
			this.SanitizeAllColumns = data.GetXAttributeBoolValue("SanitizeAllColumns", true);
			if (!this.SanitizeAllColumns)
				this.Columns.Read(data.Element("Columns"));
		}

		/// <summary>
		/// Each setting becomes an attribute on the element returned by the base Save. The Columns
		/// child element is added only when SanitizeAllColumns is false.
		/// </summary>
		public override XElement Save(string name)
		{
			XElement data = base.Save(name);
			data.Add(
				XmlUtil.CreateAttribute("RemoveSystemCharacters", this.RemoveSystemCharacters),
				XmlUtil.CreateAttribute("TabsMode", this.TabsMode),
				XmlUtil.CreateAttribute("LineBreaksMode", this.LineBreaksMode),
				XmlUtil.CreateAttribute("RemoveAsciiFeFf", this.RemoveAsciiFeFf),
				XmlUtil.CreateAttribute("TrimLeadingSpaces", this.TrimLeadingSpaces),
				XmlUtil.CreateAttribute("TrimTrailingSpaces", this.TrimTrailingSpaces),
				XmlUtil.CreateAttribute("RemoveRepeatingSpaces", this.RemoveRepeatingSpaces),
				XmlUtil.CreateAttribute("RemoveXmlHtmlTags", this.RemoveXmlHtmlTags),
				XmlUtil.CreateAttribute("SanitizeAllColumns", this.SanitizeAllColumns));
			if (!this.SanitizeAllColumns)
				data.Add(this.Columns.Save("Columns"));
			return data;
		}

		public override ActionBase Clone()
		{
			// The base Clone creates the instance, and each setting is then copied. Columns is
			// cloned rather than shared.
			SanitizeAction newOne = Clone<SanitizeAction>();
			newOne.RemoveSystemCharacters = this.RemoveSystemCharacters;
			newOne.TabsMode = this.TabsMode;
			newOne.LineBreaksMode = this.LineBreaksMode;
			newOne.RemoveAsciiFeFf = this.RemoveAsciiFeFf;
			newOne.TrimLeadingSpaces = this.TrimLeadingSpaces;
			newOne.TrimTrailingSpaces = this.TrimTrailingSpaces;
			newOne.RemoveRepeatingSpaces = this.RemoveRepeatingSpaces;
			newOne.RemoveXmlHtmlTags = this.RemoveXmlHtmlTags;
			newOne.SanitizeAllColumns = this.SanitizeAllColumns;
			newOne.Columns = this.Columns.Clone();
			return newOne;
		}

		/// <summary>
		/// Builds the text from fixed sentences: a general one, one per enabled flag, and one for
		/// each of the two modes through GetSanitizeDescription. It ends with either a note that
		/// all columns are covered or a paragraph followed by a bullet list of the chosen columns.
		/// </summary>
		public override void GenerateDocumentation(Step step, Appendices appendices, CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("This step sanitizes text values of the data table. It removes hidden system characters from texts and has additional options to remove extra spaces and to standardize line breaks.");

			if (this.RemoveSystemCharacters)
				step.Description.AddText("All system invisible characters with codes 0-7 and 14-31, which can be contained in text values, are removed from the texts.");

			step.Description.AddText(GetSanitizeDescription(TabsMode, "Tab characters"));
			step.Description.AddText(GetSanitizeDescription(LineBreaksMode, "New line characters"));

			if (this.RemoveAsciiFeFf)
				step.Description.AddText("Windows-style line breaks which consist of two characters (ASCII 13 followed by ASCII 10) are converted to simple line breaks made of a single ASCII 10 character. Form Feed characters (ASCII 13) are also replaced with the space characters.");

			if (this.TrimLeadingSpaces)
				step.Description.AddText("All leading spaces of text values are trimmed.");

			if (this.TrimTrailingSpaces)
				step.Description.AddText("All trailing spaces of text values are trimmed.");

			if (this.RemoveRepeatingSpaces)
				step.Description.AddText("Sequences of 2 or more spaces in values are replaced with single spaces.");

			if (this.RemoveXmlHtmlTags)
				step.Description.AddText("Attempts to remove all XML/HTML tags from values.");

			if (this.SanitizeAllColumns)
				step.Description.AddText("Sanitization is applied to all columns of the data table.");
			else
			{
				step.AddParagraph("Sanitization is applied to the following data table columns");
				step.Items.Add(new List(ListType.Unordered, this.Columns.ToColumnNames()));
			}
		}

		/// <summary>
		/// Maps a mode to a sentence. Any mode other than DoNothing, Remove and RemoveRepeating
		/// falls through to the replace-with-spaces wording. For example, Remove with "Tab
		/// characters" gives "Remove Tab characters.".
		/// </summary>
		private string GetSanitizeDescription(SanitizeMode mode, string attribute)
		{
			if (mode == SanitizeMode.DoNothing)
				return "Do not modify " + attribute + ".";
			
			if (mode == SanitizeMode.Remove)
				return "Remove " + attribute + ".";

			if (mode == SanitizeMode.RemoveRepeating)
				return "Replace sequences of " + attribute + ".";
			
			return "Replace " + attribute + " with spaces.";
		}
	}
}
