/*
 * Defines a connector that holds a login, password, gateway and in-use option, and carries them
 * between an XML element and its properties. Read and Save first let the base class handle its own
 * part, then process these four fields. Clone copies them onto a new instance, and the
 * documentation method lists the gateway and in-use option in a two-column table. The enums below
 * name export modes, in-use options and column types.
 */
using System;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// 1010data client
    /// </summary>
    [HiddenFeature]
    [DataConnectorClass(ClassName, "1010data server connector", isEditable: true)]
    [DisplayName("1010data")]
    public class TenTenDataConnector : DataConnectorBase
    {
        public const string ClassName = "1010data";

        /// <summary>
        /// Until Read or the setter assigns it, this holds default(TenTenDataInUseOption), which is
        /// EnterSession, the member with value zero.
        /// </summary>
        private TenTenDataInUseOption _inUseOption;
        

        #region PROPERTIES


        private String _username = string.Empty;
        private String _password = string.Empty;
        private String _gateway = string.Empty;

        /// <summary>
        /// User ID
        /// </summary>
        public String Login
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// Password
        /// </summary>
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Gateway
        /// </summary>
        public String Gateway
        {
            get { return _gateway; }
            set { _gateway = value; }
        }

        public TenTenDataInUseOption InUseOption
        {
            get { return _inUseOption; }
            set { _inUseOption = value; }
        }

        #endregion


        #region BASE METHODS

        /// <summary>
        /// The base reads its shared settings first, then this method fills the connector's own
        /// fields. Only the gateway is trimmed.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);

            Login = XmlUtil.dpl(data, "login", "<login-key>");
            Password = XmlUtil.dpl(data, "password", "<password-key>");
            Gateway = data.GetXAttributeValue("gateway", makeTrim: true);
            InUseOption = XmlUtil.GetXAttributeEnumValue<TenTenDataInUseOption>(data, "InUseOption");
        }

        public override XElement Save(string name)
        {
            XElement element = base.Save(name);

            // An empty gateway writes no attribute at all, so a saved element may lack "gateway".
            XmlUtil.AddStringAttributeIfNotEmpty(element, "gateway", Gateway);

            XmlUtil.dpl(element, "login", Login, "<login-key>");
            XmlUtil.dpl(element, "password", Password, "<password-key>");
            // This is written on every save. XAttribute stores the enum as its member name, for
            // example "DoNotLogin".
            element.Add(new XAttribute("InUseOption", this.InUseOption));

            return element;
        }

        public override DataConnectorBase Clone()
        {
            // The base Clone<T> creates the instance, and the lines below copy the four connector
            // fields. Any new field must be copied here too, or clones will lose it.
            var newObj = this.Clone<TenTenDataConnector>();
            newObj.Gateway = Gateway;
            newObj.Login = Login;
            newObj.Password = Password;
            newObj.InUseOption = InUseOption;

            return newObj;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            Documentation.Table table = new Documentation.Table(2);
            subsection.Items.Add(table);
            table.AddRow("Connection Type", "1010data");
            // If the gateway is null or empty, the table shows "Not specified" instead of a blank
            // cell.
            table.AddRow("Gateway", String.IsNullOrEmpty(Gateway) ? "Not specified" : Gateway);
            table.AddRow("Use when exporting to 1010data", EnumUtil.GetEnumDescription(this.InUseOption));
        }

        #endregion
    }
}

namespace Morph.CSContracts
{
    public enum TenTenDataExportMode
    {
        Append,
        Replace,
        Create
    }

    /// <summary>
    /// Member order matters, because the first member is the value an unset field takes. The
    /// Description texts supply the labels used in documentation.
    /// </summary>
    public enum TenTenDataInUseOption
    {
        /// <summary>
        /// Enter existing session
        /// </summary>
        [System.ComponentModel.Description("Enter existing session")]
        EnterSession,
        /// <summary>
        /// End existing session
        /// </summary>
        [System.ComponentModel.Description("End existing session")]
        EndSession,
        /// <summary>
        /// Do not log in
        /// </summary>
        [System.ComponentModel.Description("Do not log in")]
        DoNotLogin
    }

    public enum TenTenDataColumnType
    {
        Integer,
        Float,
        Text
    }
}
