using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// A page of a module's report: its name, whether the PDF export includes it, and the
    /// elements on it. Saved as an element with the attributes Name and IncludeInReport and the
    /// children PageSetup and ReportObjects.
    /// </summary>
    public class ReportPage : IXmlPersistable
    {
        private string _name = string.Empty;

        public ReportPage()
        {
            this.ReportObjects = new ReportObjectCollection(this);
        }

        public ReportPage(string name)
            : this()
        {
            this._name = name;
        }

        public string Name
        {
            get => this._name;
            set => this._name = value;
        }

        public bool IncludeInReport { get; set; } = true;

        /// <summary>
        /// The report the page belongs to; set when the page is added to the report's pages.
        /// </summary>
        public Report Report { get; set; }

        public Module Module
        {
            get => this.Report?.Module;
        }

        public ReportObjectCollection ReportObjects { get; set; }

        /// <summary>
        /// The page's own orientation and margin, used when it does not take the report's.
        /// </summary>
        public PageSetup PageSetup { get; set; } = new PageSetup();

        /// <summary>
        /// The setup the page is laid out with: the report's, unless the page sets its own.
        /// </summary>
        public PageSetupBase ActualPageSetup
        {
            get => this.PageSetup.UseReportPageSetup && this.Report != null ? this.Report.PageSetup : this.PageSetup;
        }

        public List<ReportTable> ReportTables
        {
            get => this.ReportObjects.OfType<ReportTable>().ToList();
        }

        public bool HasReportTables
        {
            get => this.ReportObjects.OfType<ReportTable>().Any();
        }

        public void ReadReferences(bool instantiateBinaryResources = true)
        {
            foreach (ReportObject item in this.ReportObjects)
            {
                item.ReadReferences(instantiateBinaryResources);
            }
        }

        public void Read(XElement data)
        {
            this.Name = XmlUtil.GetXAttributeValue(data, "Name");
            this.IncludeInReport = XmlUtil.GetXAttributeBoolValue(data, "IncludeInReport", true);
            this.PageSetup = new PageSetup();
            XElement pageSetup = data.Element("PageSetup");
            if (pageSetup != null)
            {
                this.PageSetup.Read(pageSetup);
            }
            this.ReportObjects.Read(data.Element("ReportObjects"));
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("Name", this.Name),
                XmlUtil.CreateAttribute("IncludeInReport", this.IncludeInReport),
                this.PageSetup.Save("PageSetup"),
                this.ReportObjects.Save("ReportObjects"));
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
