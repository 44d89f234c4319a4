using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.BI;
using Morph.CSContracts.Converters;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Delete rows from db based on matching columns
	/// </summary>
	[MiniHelp("Delete rows in a database table where key fields match (or don't match) TordaNix table.")]
	[DisplayName("Delete matching database rows")]
	[HelpTopic("deletedbrowsbykeys")]
	[Tags("Workflow")]
	public class DeleteDbRowsByKeysTransformation : TransformationBase
	{
		/// <summary>
		/// By default the step is disabled when nothing matches, so no delete runs for input that
		/// matches nothing.
		/// </summary>
		public DeleteDbRowsByKeysTransformation() : base(1, 1)
		{
			this.DataConnectorName = String.Empty;
			this.TableName = new TypifiedText();
			this.MatchingColumns = new NamePairCollection();
			this.DisableWhenNothingMatched = true;
		}

		private String dataConnectorName;
		/// <summary>
		/// Name of a database connection in the current project..
		/// </summary>
		public String DataConnectorName
		{
			get { return this.dataConnectorName; }
			set { this.dataConnectorName = value; }
		}

		private Boolean isDataConnectorShared;
		/// <summary>
		/// TRUE if DataConnectorName refers to a shared data connector, FALSE otherwise.
		/// </summary>
		public Boolean IsDataConnectorShared
		{
			get { return this.isDataConnectorShared; }
			set { this.isDataConnectorShared = value; }
		}

		private TypifiedText tableName;
		/// <summary>
		///  Table name of a table in the database defined by the DataConnectorName property where the DML (Data Manipulation Language) command will be executed..
		/// </summary>
		public TypifiedText TableName
		{
			get { return this.tableName; }
			set { this.tableName = value; }
		}

		private Boolean deleteNotMatching;
		/// <summary>
		/// TRUE if rows should be deleted if rows in a database are not matching the input dataset, FALSE if rows in database should be deleted if they are corresponding to the values in input dataset by MatchingColumns.
		/// </summary>
		public Boolean DeleteNotMatching
		{
			get { return this.deleteNotMatching; }
			set { this.deleteNotMatching = value; }
		}

		private Boolean disableWhenNothingMatched;
		/// <summary>
		/// TRUE if the transformation should be disabled when input dataset and the database table have no corresponding rows. FALSE if execution should not be affected by matching.
		/// </summary>
		public Boolean DisableWhenNothingMatched
		{
			get { return this.disableWhenNothingMatched; }
			set { this.disableWhenNothingMatched = value; }
		}

		private NamePairCollection matchingColumns;
		/// <summary>
		/// Pair of columns by witch corresponding are detected
		/// </summary>
		public NamePairCollection MatchingColumns
		{
			get { return this.matchingColumns; }
			set { this.matchingColumns = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// The connector name, a non-empty table name and at least one column pair are
			// required.
			ValidationUtil.ValidateRequiredStringProperty(res, this.DataConnectorName, TRDeleteDbRowsByKeys.DataConnectorNotSpecified, false);

			this.TableName.ValidateProperties(res, TRDeleteDbRowsByKeys.DestinationTableNotSpecified, true, proj.Parameters);

			if (Util.IsListNullOrEmpty(this.MatchingColumns))
				res.Add(TR.NoValueEqualityConstraints);
		}

		public override String Description
		{
			get
			{
				if (!this.ArePropertiesValid)
					return null;
				var dsc = TR.DeleteDbRowsByKey1 + Util.InDoubleQuotes(this.TableName.Value)
					+ TR.DeleteDbRowsByKey2 + Util.InDoubleQuotes(this.DataConnectorName)
					+ TR.DeleteDbRowsByKey3;
				// The description is only prefixed differently for the delete-non-matching mode.
				if (this.DeleteNotMatching)
					dsc += TR.DeleteDbRowsByKey4;
				dsc += TR.DeleteDbRowsByKey5;
				return dsc;
			}
		}

		/// <summary>
		/// Deleting rows from a database changes outside state, so this step always reports side
		/// effects.
		/// </summary>
		public override Boolean CausesSideEffects
		{
			get { return true; }
		}

		public override void CollectParameterNames()
		{
			TableName.CollectParameterNames(this.RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// Only the Second name of each pair is reported as a column of the input dataset.
			this.CollectColumnNames((this.MatchingColumns.Select(_ => _.Second)));
		}

		public override void ReadOverride(XElement data)
		{
			// DataConnector
			this.DataConnectorName = XmlUtil.GetXAttributeValue(data, SN.DataConnectorName, true);
			this.IsDataConnectorShared = XmlUtil.GetXAttributeBoolValue(data, SN.IsDataConnectorShared);

			this.TableName.Read(data.Element(SN.TableName));

			this.DeleteNotMatching = XmlUtil.GetXAttributeBoolValue(data, SN.DeleteNotMatchingRows);

			this.MatchingColumns.Read(data.Element(SN.MatchingColumns));

			// If the attribute is missing, DisableWhenNothingMatched defaults to true, matching
			// the constructor.
			this.DisableWhenNothingMatched = XmlUtil.GetXAttributeBoolValue(data, SN.DisableWhenNothingMatched, true);

		}

		public override XElement Save(String name)
		{ var dataEl = base.Save(name);

		// An empty connector name writes no attribute, so Read must treat it as optional.
		XmlUtil.AddStringAttributeIfNotEmpty(dataEl, SN.DataConnectorName, this.DataConnectorName);
		dataEl.Add(new XAttribute(SN.IsDataConnectorShared, this.IsDataConnectorShared));

		dataEl.Add(this.TableName.Save(SN.TableName));

		dataEl.Add(new XAttribute(SN.DeleteNotMatchingRows, this.DeleteNotMatching));

		dataEl.Add(this.MatchingColumns.Save(SN.MatchingColumns));

		dataEl.Add(new XAttribute(SN.DisableWhenNothingMatched, this.DisableWhenNothingMatched));
		return dataEl;
		}

		public override TransformationBase Clone()
		{
			return new DeleteDbRowsByKeysTransformation()
			{
				DataConnectorName = this.DataConnectorName,
				IsDataConnectorShared = this.IsDataConnectorShared,
				TableName = this.TableName.Clone(),
				DeleteNotMatching = this.DeleteNotMatching,
				MatchingColumns = this.MatchingColumns.Clone(),
				DisableWhenNothingMatched = this.DisableWhenNothingMatched
			};
		}

		public override void GenerateDocumentation(Documentation.Step step)
		{
		}
	}
}
