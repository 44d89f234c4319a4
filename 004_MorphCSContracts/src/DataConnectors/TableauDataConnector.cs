/*
 * Concrete Tableau Server connector that adds only the Host value to what TableauDataConnectorBase
 * already reads, writes and clones. Each override calls the base first and then handles Host. The
 * documentation table shows the host, plus the site ID when one is set.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Logging;

namespace Morph.CSContracts.DataConnectors
{
	[DisplayName("Tableau Server")]
	[DataConnectorClass(ClassName, "Tableau Server connector")]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
	public class TableauDataConnector : TableauDataConnectorBase
	{
		/// <summary>
		/// A constructor that initializes an initial state of an instance of the Tableau data connector.
		/// </summary>
		public TableauDataConnector()
		{
		}

        public override void Read(XElement data)
		{
			base.Read(data);
			// The base Read does not touch Host, so it is read here under the shared AttrName_Host
			// constant.
			this.Host = XmlUtil.GetXAttributeValue(data, Consts_DataConnectors.AttrName_Host, true);
		}

		public override XElement Save(string name)
		{
			var main = base.Save(name);
			main.Add(XmlUtil.CreateAttribute(Consts_DataConnectors.AttrName_Host, this.Host));
			return main;
		}

        public override DataConnectorBase Clone()
		{
			// This resolves to TableauDataConnectorBase.Clone<T>, which copies the account,
			// password, site, sign-in method and auth data but not Host. That is why Host is
			// copied on the next line.
			var result = base.Clone<TableauDataConnector>();
			result.Host = this.Host;
			return result;
		}

        /// <summary>
        /// Lists only the host and site ID. The account, password and sign-in method are not shown.
        /// </summary>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
			var table = new Documentation.Table(2);
			subsection.Items.Add(table);
			table.AddRow(StringConstants.DocProp, StringConstants.DocValue);
			table.AddRow(Consts_DataConnectors.AttrDoc_Host, this.Host);
			// An empty site ID produces no row, matching Save in the base, which omits an empty
			// site ID.
			if (!string.IsNullOrEmpty(this.SiteID))
			{
				table.AddRow(Consts_DataConnectors.AttrDoc_SiteID, this.SiteID);
            }
        }
    }
}
