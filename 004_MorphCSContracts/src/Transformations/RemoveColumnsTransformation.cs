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
	/// This class represents a transformation action that removes columns.
	/// </summary>
	[ActionCategory("Transform", "Basic"), DisplayName("Remove columns"), MiniHelp("Remove one or more columns."), HelpTopic("remove")]
	public class RemoveColumnsTransformation : ActionBase
	{
		private StringCollection mColumnNames = new StringCollection();

		/// <summary>
		/// Initializes a new instance of RemoveColumnsTransformation.
		/// </summary>
		public RemoveColumnsTransformation()
			: base(1, 1)
		{
		}

		/// <summary>
		/// Gets or sets the list of column names to be removed.
		/// </summary>
		public StringCollection ColumnNames
		{
			get { return mColumnNames; }
			set { mColumnNames = value; }
		}

		/// <summary>
		/// When overridden in derived classes, validates action properties.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Collection of error message strings.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// An empty list is an error, which the Description getter relies on when it reads
			// ColumnNames[0].
			if (!this.ColumnNames.Any()) res.Add("List of columns to remove must not be empty.");

			// Existence is checked only once the input is calculated; before that only the
			// non-empty rule applies.
			if (IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.ColumnNames);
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
					// At most two names are shown; for five columns the text is "Remove columns A,
					// B and 3 more".
					string desc = "Remove columns " + ContractsUtil.ColumnName(ColumnNames[0]);
					if (ColumnNames.Count > 1)
						desc += ", " + ContractsUtil.ColumnName(ColumnNames[1]);
					if (ColumnNames.Count > 2)
						desc += " and " + (ColumnNames.Count - 2).ToString() + " more";
					return desc;
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Collects names of all columns used in the action into column names collection.
		/// </summary>
		public override void CollectColumnNames()
		{
			CollectColumnNames(this.ColumnNames);
		}

		#region Xml serialization routines

		/// <summary>
		/// Initializes the object from an Xml node.
		/// </summary>
		/// <param name="data">The Xml node containing object data.</param>
		public override void ReadOverride(XElement data)
		{
			// Reads into the existing collection instead of replacing it, so the collection
			// instance stays the same.
			this.ColumnNames.Read(data.Element("columns"));
		}

		/// <summary>
		/// Serializes the object to an Xml node.
		/// </summary>
		/// <param name="name">The name of the Xml node to serialize data into.</param>
		/// <returns>The Xml node containing object data.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(this.ColumnNames.Save("columns"));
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
			// QuantityString phrases the count of columns; the names follow as a bulleted list.
			step.Description.AddText("Remove " + ContractsUtil.QuantityString(this.ColumnNames, "source column") + " from input.");
			step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, ColumnNames));
		}
	}
}
