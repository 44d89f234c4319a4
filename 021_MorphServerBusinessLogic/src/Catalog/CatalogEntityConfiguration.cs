/*
 * Turns stored configuration XML for a catalog entity into a typed object and back. Parse treats
 * blank text as no configuration, parses anything else and tries each loader in
 * ConfigurationLoaders in turn, keeping the first non-null result. An element named Partition
 * becomes a ConnectorPartitionConfiguration, and any other element is kept whole as an
 * UnsupportedConfiguration, whose Save hands that element back unchanged.
 */
using System;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Catalog {
	public abstract class CatalogEntityConfiguration {
		public abstract XElement Save();

		/// <summary>
		/// Builds a new instance on every read, so two reads never return the same reference.
		/// </summary>
		public static NoConfiguration None => new NoConfiguration();

		public static CatalogEntityConfiguration Parse(string rawXml) {
			// "loose coupling", to eventually have the option to skip this whole 
			// thing and just store the raw XML into a string and re-use it, per hub configuration. 
			// if coupled, it means each new type here needs recompiling...
			if (string.IsNullOrWhiteSpace(rawXml)) {
				return None;
			}

			// Malformed XML throws here; it does not fall back to UnsupportedConfiguration.
			XElement xml = XElement.Parse(rawXml);
			foreach (Func<XElement, CatalogEntityConfiguration> loader in CatalogEntityConfiguration.ConfigurationLoaders) {
				CatalogEntityConfiguration maybe = loader(xml);
				if (maybe != null) {
					return maybe;
				}
			}

			return new UnsupportedConfiguration(xml);
		}
		/// <summary>
		/// Order matters: the second loader accepts any non-null element, so the Partition loader
		/// must stay ahead of it or partitions would be kept as raw XML.
		/// </summary>
		private static readonly Func<XElement, CatalogEntityConfiguration>[] ConfigurationLoaders = new Func<XElement, CatalogEntityConfiguration>[]{
			(XElement element) => {
				// Partition
				if (element?.Name!="Partition"){
					return null;
				}

				return ConnectorPartitionConfiguration.Parse(element);
			},
			(XElement element) => {
				// unsupported - future proof
				if (element == null){
					return null;
				}

				return new UnsupportedConfiguration(element);
			},
			(XElement element) => {
				// no - no config
				if (element != null){
					return null;
				}

				return new NoConfiguration();
			}
		};
	}

	public sealed class ConnectorPartitionConfiguration : CatalogEntityConfiguration {
		public const string XmlItemName = "Partition";

		public string PartitionName { get; set;}
		public string ExpectedConnectorType { get; set;}

		public static ConnectorPartitionConfiguration Parse(XElement element){
			return new ConnectorPartitionConfiguration(){
				PartitionName        = element.Attribute("Name")?.Value,
				ExpectedConnectorType = element.Attribute("ExpectedConnectorType")?.Value
			};
		}

		public override XElement Save(){
			// PartitionName must be set before saving, since XAttribute rejects a null value.
			var node = new XElement(XmlItemName, new XAttribute("Name", this.PartitionName));
			// An empty ExpectedConnectorType is left out, so it parses back as null.
			if (string.IsNullOrEmpty(ExpectedConnectorType) == false){
				node.Add(new XAttribute("ExpectedConnectorType", this.ExpectedConnectorType));
			}

			return node;
		}
	}

	public sealed class NoConfiguration : CatalogEntityConfiguration {
		public override XElement Save() { return null; }
	}
	public sealed class UnsupportedConfiguration : CatalogEntityConfiguration {
		private readonly XElement _rawBody;
		public UnsupportedConfiguration(XElement element) {
			this._rawBody = element;
		}

		public override XElement Save() { return this._rawBody;}
	}
}
