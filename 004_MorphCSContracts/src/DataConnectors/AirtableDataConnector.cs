/*
 * Airtable connector settings: a personal access token, a base ID and an optional test table name,
 * persisted on top of the base connector's XML. The token is stored as an encoded child element,
 * while BaseId and TestTableName are attributes written only when non-empty. Each instance owns a
 * lazily created throttle allowing RateLimit calls per RateLimitingPeriod.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors {
	/// <summary>
	/// Data connector for Airtable
	/// </summary>
	[DataConnectorClass(ClassName, "Airtable connector", "", true)]
	[DisplayName("Airtable")]
	[SystemAttribute(KnownSystem.Airtable)]
	public class AirtableDataConnector : DataConnectorBase {
		public const string ClassName = "Airtable";
		public const int RateLimit = 5;
		public const int RateLimitingPeriod = 1000;

		string _pat = string.Empty;
		public string PAT { get => _pat; set => _pat = value; }

		string _baseId = string.Empty;
		public string BaseId { get => _baseId; set => _baseId = value; }

		string _testTableName = string.Empty;
		public string TestTableName { get => _testTableName; set => _testTableName = value; }

		/// <summary>
		/// The throttle is built on first access to Throttle.Value and is not copied by Clone, so
		/// each clone gets its own limiter.
		/// </summary>
		readonly Lazy<IThrottle> _throttle = new Lazy<IThrottle>(() => RateLimiterFactory.CreateThrottle(RateLimit, RateLimitingPeriod));
		public Lazy<IThrottle> Throttle => _throttle;

		public AirtableDataConnector() {
		}

		public override void Read(XElement data) {
			base.Read(data);
			PAT = data.EncodedElementValue("PAT", "AdminCenter");
			BaseId = XmlUtil.GetXAttributeValue(data, "BaseId");
			TestTableName = XmlUtil.GetXAttributeValue(data, "TestTableName");
		}

		public override XElement Save(string name) {
			var r = base.Save(name);

			//PAT
			r.AddEncodedElement("PAT", PAT, "AdminCenter");

			//BaseId
			XmlUtil.AddStringAttributeIfNotEmpty(r, "BaseId", BaseId);

			//test table name
			XmlUtil.AddStringAttributeIfNotEmpty(r, "TestTableName", TestTableName);

			return r;
		}

		public override DataConnectorBase Clone() {
			var r = base.Clone<AirtableDataConnector>();
			r.PAT = PAT;
			r.BaseId = BaseId;
			r.TestTableName = TestTableName;

			return r;
		}

		protected override void GenerateDocumentationOverride(Subsection subsection) {
			// Documents only the base ID, as a two-column table with a description row and a value
			// row.
			var table = new Documentation.Table(2);
			subsection.Items.Add(table);

			table.AddRow("Base ID", "Identifier of the Airtable base");
			table.AddRow("BaseId", BaseId);
		}
	}
}
