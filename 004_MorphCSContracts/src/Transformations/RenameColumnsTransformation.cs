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
	/// This class represents a transformation action that renames columns.
	/// </summary>
	[ActionCategory("Transform", "Basic"), DisplayName("Rename columns"), MiniHelp("Rename one or more columns."), HelpTopic("rename")]
	public class RenameColumnsTransformation : ActionBase
	{
		/// <summary>
		/// Assigned by each constructor: the parameterless one seeds a single blank pair for
		/// editing; the other takes the given collection as is.
		/// </summary>
		private NamePairCollection mNames;

		/// <summary>
		/// Initializes a new instance of RenameColumnsTransformation.
		/// </summary>
		public RenameColumnsTransformation()
			: base(1, 1)
		{
			// The blank pair fails validation until both names are filled in.
			this.Names = new NamePairCollection(new NamePair[] { new NamePair() });
		}

		/// <summary>
		/// Initializes a new instance of RenameColumnsTransformation with specified name map.
		/// </summary>
		/// <param name="names">Name map to set</param>
		public RenameColumnsTransformation(NamePairCollection names)
			: base(1, 1)
		{
			this.Names = names;
		}

		/// <summary>
		/// Gets or sets the map of new column names and old column names.
		/// </summary>
		public NamePairCollection Names
		{
			get { return mNames; }
			set { mNames = value; }
		}

		/// <summary>
		/// When overridden in derived classes, validates action properties.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Collection of error message strings.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// A null collection is reported here, but the loop below still enumerates Names, so
			// null is not supported past this point.
			if (CollectionUtil.IsListNullOrEmpty(this.Names))
				res.Add("At least 1 name entry is required.");
			foreach (var entry in this.Names)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, entry.Name1, "Original name");
				ValidationUtil.ValidateRequiredStringProperty(res, entry.Name2, "New column name");
				ValidationUtil.ValidateColumnName(res, entry.Name2, "New column name");
				// Case-sensitive comparison, so a rename that only changes case counts as a
				// different name.
				if (String.Compare(entry.Name2, entry.Name1, false) == 0)
					res.Add("Original name and new name in column rename entry must be different from each other.");
			}
			// Each original name may appear only once, and so may each new name.
			ValidationUtil.ValidateDuplicateNames(res, this.Names.Names1, "Original name");
			ValidationUtil.ValidateDuplicateNames(res, this.Names.Names2, "New column name");
			if (IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.Names.Names1);
				// Simulates the result of the renames on the input's column list to catch a new
				// name that collides with a column left unrenamed, e.g. renaming A to B while B is
				// kept.
				var fieldValidationDict = this.FirstInput.Dataset.FieldNames.ToDictionary(n => n, n => n);
				foreach (var entry in this.Names)
					fieldValidationDict[entry.Name1] = entry.Name2;
				ValidationUtil.ValidateDuplicateNames(res, fieldValidationDict.Select(kv => kv.Value), "Rename columns");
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
					// Validation rejects an empty list, so this fallback is only reached if
					// validity is judged without that check.
					if (this.Names.Any())
					{
						// Only the first pair is named; with three pairs the text is "Rename A to
						// B and 2 more".
						string desc = "Rename " + ContractsUtil.ColumnName(Names[0].Name1) + " to " + ContractsUtil.ColumnName(Names[0].Name2);
						if (Names.Count > 1)
							desc += " and " + (Names.Count - 1).ToString() + " more";
						return desc;
					}
					else
					{
						return DisplayName + ".";
					}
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
			// Both the old and new names count as used columns.
			this.CollectColumnNames(this.Names.Select(np => np.Name1));
			this.CollectColumnNames(this.Names.Select(np => np.Name2));
		}

		#region Xml serialization routines

		/// <summary>
		/// Initializes the object from an Xml node.
		/// </summary>
		/// <param name="data">The Xml node containing object data.</param>
		public override void ReadOverride(XElement data)
		{
			// Reads into the existing collection, so Names must not be null when loading.
			Names.Read(data.Element("names"));
		}

		/// <summary>
		/// Serializes the object to an Xml node.
		/// </summary>
		/// <param name="name">The name of the Xml node to serialize data into.</param>
		/// <returns>The Xml node containing object data.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(this.Names.Save("names"));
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
			step.Description.AddText("Rename " + ContractsUtil.QuantityString(this.Names, "source column") + ".");
			// Two-column table with a header row, then one row per pair in list order.
			Documentation.Table table = new Morph.CSContracts.Documentation.Table(2);
			table.AddRow("Original column name", "New column name");
			foreach (var kv in this.Names)
				table.AddRow(kv.Name1, kv.Name2);
			step.Items.Add(table);
		}
	}
}
