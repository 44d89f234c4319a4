/*
 * Holds a webhook endpoint connector's server URL, webhook ID and secret key, and moves them to
 * and from XML. Read fills the values after the base class reads its own data. Save adds them to
 * the element the base class builds, so both methods must use the same attribute names. The URL
 * and ID are plain attributes, while the key goes through the encrypted-value helpers.
 */
using System.Xml.Linq;
using Newtonsoft.Json;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Represents data connector for TordaNix Webhook Endpoint message queue. 
	/// </summary>
	[DataConnectorClass("Webhook Endpoint", "Webhook endpoint connector", "", true)]
	[DisplayName("Webhook endpoint")]
	[SystemAttribute(KnownSystem.TordaNixServer, KnownSystem.WebApi)]
	public class WebhookEndpointDataConnector : DataConnectorBase
	{
		public const string ClassName = "Webhook Endpoint";

		private string _serverUrl = string.Empty;
		private string _webhookId = string.Empty;
		private string _webhookSecretKey = string.Empty;
		
		/// <summary>
		/// Specifies IDs of messages to be processed (messages cherrypicking)
		/// </summary>
		public Microsoft.FSharp.Core.FSharpOption<string[]> MessageIds = Microsoft.FSharp.Core.FSharpOption<string[]>.None;
		
		
		public WebhookEndpointDataConnector()
		{
			
		}
		
		public string ServerUrl
		{
			get { return this._serverUrl; }
			set { this._serverUrl = value; }
		}
		
		public string WebhookId
		{
			get { return this._webhookId; }
			set { this._webhookId = value; }
		}
		
		public string WebhookSecretKey
		{
			get { return this._webhookSecretKey; }
			set { this._webhookSecretKey = value; }
		}
		
		public override void Read(XElement data)
		{
			// base data
			base.Read(data);
			
			// parameters
			this.ServerUrl = XmlUtil.GetXAttributeValue(data, "serverUrl", true);
			this.WebhookId = XmlUtil.GetXAttributeValue(data, "webhookId", true);
			// Unlike the attributes above, the key is read through the encrypted-value helper, so
			// Save must write it with SetEncryptedValue under the same name for a saved connector
			// to load back.
			this.WebhookSecretKey = XmlUtil.GetEncryptedValue(data, "webhookSecretKey", "name");
		}
		
		public override XElement Save(string name)
		{
			// base data
			var result = base.Save(name);
			
			// parameters
			XmlUtil.AddStringAttributeIfNotEmpty(result, "serverUrl", this.ServerUrl);
			// Empty URL or ID values are skipped rather than written as empty attributes.
			XmlUtil.AddStringAttributeIfNotEmpty(result, "webhookId", this.WebhookId);
			XmlUtil.SetEncryptedValue(result, "webhookSecretKey", this.WebhookSecretKey, "name");
			
			// result
			return result;
		}

		public override DataConnectorBase Clone()
		{
			// The base clone creates an instance of this class, and the three settings below are
			// then copied onto it.
			var result = base.Clone<WebhookEndpointDataConnector>();
			result.ServerUrl = this.ServerUrl;
			result.WebhookId = this.WebhookId;
			result.WebhookSecretKey = this.WebhookSecretKey;
			return result;
		}

		
		protected override void GenerateDocumentationOverride(Subsection subsection)
		{
			var table = new Documentation.Table(2);
			subsection.Items.Add(table);
			table.AddRow("Parameter", "Value");
			// Only the URL and ID are listed, which keeps the secret key out of the generated
			// documentation.
			table.AddRow("Server URL", this.ServerUrl);
			table.AddRow("Webhook ID", this.WebhookId);
		}
	}
}
