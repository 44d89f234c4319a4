using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
	/// <summary>
	/// This class represents a transformation action that removes rows with all empty values.
	/// </summary>
	[ActionCategory("Transform", "Advanced"), DisplayName("Remove empty rows"), MiniHelp("Remove rows where all values are empty or whitespace."), HelpTopic("removeemptyrows")]
	public class RemoveEmptyRowsTransformation : ActionBase
	{
		/// <summary>
		/// The defaults here match the defaults ReadOverride applies to missing attributes, so new
		/// and loaded steps behave alike.
		/// </summary>
		private RemoveEmptyRowsMode mMode = RemoveEmptyRowsMode.Empty;
		private bool mRemoveTop = true;
		private bool mRemoveBetween = true;
		private bool mRemoveBottom = true;
		private StringCollection mIgnoreColumnNames = new StringCollection();

		/// <summary>
		/// Initializes a new instance of RemoveEmptyRowsTransformation.
		/// </summary>
		public RemoveEmptyRowsTransformation()
			: base(1, 1)
		{
		    // Marked as edited at creation, since every option has a usable default.
		    this.IsEdited = true;
		}

		/// <summary>
		/// Gets or sets the criteria of rows to be removed.
		/// </summary>
		public RemoveEmptyRowsMode Mode
		{
			get { return mMode; }
			set { mMode = value; }
		}

		/// <summary>
		/// Gets or sets indicator to remove empty rows at the top.
		/// </summary>
		public bool RemoveTop
		{
			get { return mRemoveTop; }
			set { mRemoveTop = value; }
		}

		/// <summary>
		/// Gets or sets indicator to remove empty rows between the first and the last non-empty rows.
		/// </summary>
		public bool RemoveBetweenFirstAndLastNonEmpty
		{
			get { return mRemoveBetween; }
			set { mRemoveBetween = value; }
		}

		/// <summary>
		/// Gets or sets indicator to remove empty rows at the bottom.
		/// </summary>
		public bool RemoveBottom
		{
			get { return mRemoveBottom; }
			set { mRemoveBottom = value; }
		}

		/// <summary>
		/// Gets or sets collection of column names to ignore while calculating emptiness for current row.
		/// </summary>
		public StringCollection IgnoreColumnNames
		{
			get { return mIgnoreColumnNames; }
			set { mIgnoreColumnNames = value; }
		}

		/// <summary>
		/// When overridden in derived classes, validates action properties.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Collection of error message strings.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// At least one region must be chosen; with all three off the step would remove
			// nothing.
			if (!this.RemoveTop && !this.RemoveBetweenFirstAndLastNonEmpty && !this.RemoveBottom)
			{
				res.Add("One of the options for removing rows must be checked.");
			}
		}

		/// <summary>
		/// When overridden in derived classes, gets human-readable description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				if (this.ArePropertiesValid)
				{
					if (this.Mode == RemoveEmptyRowsMode.Empty)
						return "Remove rows where all values are empty.";
					else
						return "Remove columns where all values are empty and consist of whitespace characters.";
				}
				else
					return null;
			}
		}

		#region Xml serialization routines

		/// <summary>
		/// Initializes the object from an Xml node.
		/// </summary>
		/// <param name="data">The Xml node containing object data.</param>
		public override void ReadOverride(XElement data)
		{
			// Each missing attribute falls back to the same default as the field initializers:
			// Empty mode and all three regions on.
			this.Mode = XmlUtil.GetXAttributeEnumValue<RemoveEmptyRowsMode>(data, "opmode", RemoveEmptyRowsMode.Empty);
			this.RemoveTop = XmlUtil.GetXAttributeBoolValue(data, "optop", true);
			this.RemoveBetweenFirstAndLastNonEmpty = XmlUtil.GetXAttributeBoolValue(data, "opfirstlast", true);
			this.RemoveBottom = XmlUtil.GetXAttributeBoolValue(data, "opbottom", true);
			// Reads into the existing collection, keeping the same instance.
			this.IgnoreColumnNames.Read(data.Element("ignorecols"));
		}

		/// <summary>
		/// Serializes the object to an Xml node.
		/// </summary>
		/// <param name="name">The name of the Xml node to serialize data into.</param>
		/// <returns>The Xml node containing object data.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(new XAttribute("opmode", this.Mode),
				new XAttribute("optop", this.RemoveTop),
				new XAttribute("opfirstlast", this.RemoveBetweenFirstAndLastNonEmpty),
				new XAttribute("opbottom", this.RemoveBottom),
				this.IgnoreColumnNames.Save("ignorecols"));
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
			string text = string.Empty;
			if (this.Mode == RemoveEmptyRowsMode.Empty)
			{
				text = "Remove rows where all values are empty";
			}
			else
			{
				text = "Remove rows where all values are empty or consist of whitespace characters";
			}
			// Top and bottom are combined into one phrase when both are set; the between region is
			// appended after.
			if (this.RemoveTop && this.RemoveBottom)
			{
				text = text + " at the top and at the bottom";
			}
			else if (this.RemoveTop)
			{
				text = text + " at the top";
			}
			else if (this.RemoveBottom)
			{
				text = text + " at the bottom";
			}
			if (this.RemoveBetweenFirstAndLastNonEmpty)
			{
				// "and" is added only when a top or bottom phrase precedes it, e.g. "at the top
				// and between the first and the last non-empty rows".
				if (this.RemoveTop || this.RemoveBottom)
				{
					text = text + " and";
				}
				text = text + " between the first and the last non-empty rows";
			}
			step.Description.AddText(text + ".");
			// The ignore list is documented only when it has entries.
			if (!CollectionUtil.IsListNullOrEmpty(this.IgnoreColumnNames))
			{
				step.AddParagraph("While evaluating rows, empty checks will not be performed for the following columns:");
				step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, this.IgnoreColumnNames));
			}
		}
	}
}
