/*
 * Holds Zendesk connection settings (an e-mail, an API key and a subdomain) and moves them to and
 * from XML, storing the key through the encrypted-value helpers. Read and Save wrap the base
 * class's handling and must use the same attribute names. Each instance also owns a lazily created
 * sliding throttle, which every caller of that connector reaches through Throttle.
 */
using System.Xml.Linq;
using Newtonsoft.Json;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Represents data connector for Zendesk
	/// </summary>
	[DataConnectorClass("Zendesk", "Zendesk connector", "", true)]
	[DisplayName("Zendesk")]
	[SystemAttribute(KnownSystem.Zendesk)]
	[UiOwner(CodeOwners.Eugene_Zaltezo)]
	[LogicOwner(CodeOwners.Eugene_Zaltezo)]
	public class ZendeskDataConnector : DataConnectorBase
	{
		public const string ClassName = "Zendesk";

		private string _email = string.Empty;
		private string _apiKey = string.Empty;
		private string _subdomain = string.Empty;
		/// <summary>
		/// ExecutionAndPublication means concurrent first reads of Throttle.Value build a single
		/// SlidingThrottle, created with 90 and a one-minute span.
		/// </summary>
		private readonly System.Lazy<IThrottle> _throttle = new System.Lazy<IThrottle>(() => 
			new SlidingThrottle(90, System.TimeSpan.FromMinutes(1)),
			System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
		
		public ZendeskDataConnector()
		{
			
		}
		public string Email
		{
			get { return this._email; }
			set { this._email = value; }
		}
		public string ApiKey
		{
			get { return this._apiKey; }
			set { this._apiKey = value; }
		}
		public string Subdomain
		{
			get { return this._subdomain; }
			set { this._subdomain = value; }
		}

		/// <summary>
		/// Gets sliding throttle instance
		/// </summary>
		public System.Lazy<IThrottle> Throttle => _throttle;

		public override void Read(XElement data)
		{
			// base data
			base.Read(data);
			
			// parameters
			this.Email = XmlUtil.GetXAttributeValue(data, "email", true);
			// The API key uses the encrypted-value helper and pairs with SetEncryptedValue in Save
			// under the same name.
			this.ApiKey = XmlUtil.GetEncryptedValue(data, "apiKey", "name");
			this.Subdomain = XmlUtil.GetXAttributeValue(data, "subdomain", true);
		}
		
		public override XElement Save(string name)
		{
			// base data
			var result = base.Save(name);
			
			// parameters
			XmlUtil.AddStringAttributeIfNotEmpty(result, "email", this.Email);
			XmlUtil.SetEncryptedValue(result, "apiKey", this.ApiKey, "name");
			XmlUtil.AddStringAttributeIfNotEmpty(result, "subdomain", this.Subdomain);
			
			// result
			return result;
		}

		public override DataConnectorBase Clone()
		{
			var result = base.Clone<ZendeskDataConnector>();
			result.Email = this.Email;
			result.ApiKey = this.ApiKey;
			result.Subdomain = this.Subdomain;
			return result;
		}

		
		protected override void GenerateDocumentationOverride(Subsection subsection)
		{
			var table = new Documentation.Table(2);
			subsection.Items.Add(table);
			table.AddRow("Parameter", "Value");
			// The API key is left out of the documentation table.
			table.AddRow("email", this.Email);
			table.AddRow("subdomain", this.Subdomain);
		}
	}
}
