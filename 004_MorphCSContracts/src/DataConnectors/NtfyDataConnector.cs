/*
 * Holds the host name and credentials for an Ntfy connector and moves them between the object and
 * XML. The password goes through a salted attribute with a fixed salt, while the user name and
 * host name are plain attributes, and Save skips any of the three that is empty. Clone copies all
 * three onto the new instance.
 */
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Attribs = Morph.CSContracts.Attributes;
using Oops = Morph.CSContracts.Constants.Oops;

namespace Morph.CSContracts.DataConnectors
{
    [Attribs.DisplayName("Ntfy")]
    [Attribs.DataConnectorClass(ClassName, "Ntfy connector", "", isEditable: true)]
    [Capabilities.SystemAttribute(Capabilities.KnownSystem.Ntfy)]
    [UiOwner(CodeOwners.Eugene_Zaltezo)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class NtfyDataConnector : DataConnectorBase
    {
        public const string ClassName = "Ntfy";
        string username = string.Empty;
        string userPassword = string.Empty;
        string hostName = string.Empty;

        public NtfyDataConnector()
        {
        }

        public string Username { get => username; set => username = value; }

        public string UserPassword { get => userPassword; set => userPassword = value; }

        public string HostName { get => hostName; set => hostName = value; }

        public override void Read(XElement data)
        {
            base.Read(data);
            // This salt must match the one Save passes, or a saved password will not read back.
            UserPassword = XmlUtil.GetXAttributeSaltValue(data, Oops._14895312ab5e88ae37134e9ba49b4aca, Oops._14896386c87148f45a4221c69d4cf11c);
            Username = XmlUtil.GetXAttributeValue(data, Oops._14895238e54112ecb40c8f9c48bd8535);
            HostName = XmlUtil.GetXAttributeValue(data, Oops._14896493667047c3e002a538ad44b87d);
        }

        public override XElement Save(string name)
        {
            var element = base.Save(name);
            XmlUtil.AddStringAttributeSaltIfNotEmpty(element, Oops._14895312ab5e88ae37134e9ba49b4aca, UserPassword, Oops._14896386c87148f45a4221c69d4cf11c);
            XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._14895238e54112ecb40c8f9c48bd8535, Username);
            XmlUtil.AddStringAttributeIfNotEmpty(element, Oops._14896493667047c3e002a538ad44b87d, HostName);
            return element;
        }

        public override DataConnectorBase Clone()
        {
            // The three connector-specific fields are copied by hand after the instance is
            // created, so a new field must be added here as well.
            var connector = Clone<NtfyDataConnector>();
            connector.Username = Username;
            connector.UserPassword = UserPassword;
            connector.HostName = HostName;
            return connector;
        }
    }
}
