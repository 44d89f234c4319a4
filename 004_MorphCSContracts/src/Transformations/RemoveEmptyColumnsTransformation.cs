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
	/// This class represents a transformation action that removes columns with all null or empty values.
	/// </summary>
	[ActionCategory("Transform", "Advanced"), DisplayName("Remove empty columns"), MiniHelp("Remove columns where all values are the same or empty."), HelpTopic("removeemptycolumns")]
	public class RemoveEmptyColumnsTransformation : ActionBase
	{
		/// <summary>
		/// No initializer, so a new step starts with the enum's zero value; ReadOverride instead
		/// defaults a missing attribute to Empty.
		/// </summary>
		private RemoveEmptyColumnsMode mMode;

		/// <summary>
		/// Initializes a new instance of RemoveEmptyColumnsTransformation.
		/// </summary>
		public RemoveEmptyColumnsTransformation()
			: base(1, 1)
		{
		    // Marked as edited at creation, since the mode already has a value and the step needs
		    // no further input to be usable.
		    this.IsEdited = true;
		}

		/// <summary>
		/// Gets or sets the criteria of columns to be removed.
		/// </summary>
		public RemoveEmptyColumnsMode Mode
		{
			get { return mMode; }
			set { mMode = value; }
		}

		/// <summary>
		/// When overridden in derived classes, gets human-readable description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				// The mode's description attribute supplies the wording, lower-cased to fit into
				// the sentence.
				if (this.ArePropertiesValid)
					return "Remove columns where all values are " + Morph.CSContracts.Util.EnumUtil.GetEnumDescription(this.Mode).ToLower() + ".";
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
			// A missing "opmode" attribute reads as Empty.
			this.Mode = XmlUtil.GetXAttributeEnumValue<RemoveEmptyColumnsMode>(data, "opmode", RemoveEmptyColumnsMode.Empty);
		}

		/// <summary>
		/// Serializes the object to an Xml node.
		/// </summary>
		/// <param name="name">The name of the Xml node to serialize data into.</param>
		/// <returns>The Xml node containing object data.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(new XAttribute("opmode", this.Mode));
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
			// Uses the same enum description as Description, so changing that text changes both.
			step.Description.AddText("Remove all columns where all values are " + Morph.CSContracts.Util.EnumUtil.GetEnumDescription(this.Mode).ToLower() + ".");
		}
	}
}
