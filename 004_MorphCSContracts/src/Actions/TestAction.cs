/*
 * Defines a hidden action that describes loading a named sample dataset, with "DummyDataset" as
 * the default name. The name is validated as required, stored in a "datasetName" attribute, copied
 * by Clone, and shown in both the description and the generated documentation.
 */
using System.Xml.Linq;

using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;


namespace Morph.CSContracts.Actions
{
	[HiddenFeature]
	[DisplayName("Test")]
	[HelpTopic("test")]
	[MiniHelp("Create a table with a dummy dataset.")]
	[ActionCategory("Create", new string[] { "Generate" })]
	public class TestAction : ActionBase
	{
		#region Fields

		private string _datasetName = "DummyDataset";

		#endregion

		#region Constructors

		public TestAction() : base(0, 1)
		{
			this.IsEdited = true;
		}

		#endregion

		#region Public Properties

		public string DatasetName
		{
			get { return _datasetName; }
			set { _datasetName = value; }
		}

		#endregion

		#region ActionBase Overrides

		public override string Description
		{
			get
			{
				return "Loading sample data '" + this.DatasetName + "'";
			}
		} // property Description

		// The description is built anew on each access from the values "Dummy" and an empty
		// string.
		public override InputOutputDescription InputOutputDescription => new InputOutputDescription("Dummy", string.Empty, true);

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, DatasetName, nameof(DatasetName), false);
		} // method ValidatePropertiesOverride

		public override void ReadOverride(XElement data)
		{
			// If the attribute is missing, the current value is kept, which is "DummyDataset" on a
			// new instance.
			this.DatasetName = XmlUtil.GetXAttributeValue(data, "datasetName", this.DatasetName);
		} // method ReadOverride

		public override XElement Save(string name)
		{
			XElement res = base.Save(name);

			// An empty name is not written, so after reload it comes back as "DummyDataset"
			// through the fallback in ReadOverride.
			XmlUtil.AddStringAttributeIfNotEmpty(res, "datasetName", this.DatasetName);

			return res;
		} // method Save

		public override ActionBase Clone()
		{
			TestAction res = base.Clone<TestAction>();

			// Only DatasetName needs copying here; everything else comes from base.Clone.
			res.DatasetName = this.DatasetName;

			return res;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("This action generates a '" + this.DatasetName + "', and serves demo purposes.");
		} // method GenerateDocumentation

		#endregion
	} // class TestAction
} // Morph.CSContracts.Actions
