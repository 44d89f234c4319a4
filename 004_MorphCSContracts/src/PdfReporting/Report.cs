using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The PDF report of a module: its pages and how the export names its file. Saved as an
    /// element with the attributes ShowPageBorders, UseCustomFileNameForPdfExport,
    /// UseExpressionForPdfExportFileName and PdfExportFileName and the children PageSetup and Pages.
    /// </summary>
    public class Report : IXmlPersistable
    {
        public const string DefaultPageName = "Page";

        private ReportPageCollection _pages;

        public Report(Module module)
        {
            this.Module = module;
            this.Pages = new ReportPageCollection(this);
        }

        public Module Module { get; private set; }

        /// <summary>
        /// The page the report designer shows; its tab is selected when the report is shown again.
        /// </summary>
        public ReportPage SelectedPage { get; set; }

        /// <summary>
        /// Setting the pages attaches each of them to this report.
        /// </summary>
        public ReportPageCollection Pages
        {
            get => this._pages;
            set
            {
                this._pages = value;
                this._pages.Report = this;
                foreach (ReportPage page in this._pages)
                {
                    page.Report = this;
                }
            }
        }

        /// <summary>
        /// The table elements of all pages, page by page.
        /// </summary>
        public List<ReportTable> ReportTables
        {
            get => this.Pages.SelectMany(p => p.ReportTables).ToList();
        }

        public bool ShowPageBorders { get; set; }

        public bool UseCustomFileNameForPdfExport { get; set; }

        public bool UseExpressionForPdfExportFileName { get; set; }

        public string PdfExportFileName { get; set; } = string.Empty;

        /// <summary>
        /// The paper size of every page, and the orientation and margin of the pages that take the report's.
        /// </summary>
        public ReportPageSetup PageSetup { get; set; } = new ReportPageSetup();

        /// <summary>
        /// A page name not used in the report: "Page 1", "Page 2", ...
        /// </summary>
        public string GetNewPageName()
        {
            int number = 1;
            while (this.Pages.KeyExists(DefaultPageName + " " + number))
            {
                number++;
            }
            return DefaultPageName + " " + number;
        }

        /// <summary>
        /// Resolves the tables the elements refer to by name, once the module's tables are read.
        /// </summary>
        public void ReadReferences(bool instantiateBinaryResources = true)
        {
            foreach (ReportPage page in this.Pages)
            {
                page.ReadReferences(instantiateBinaryResources);
            }
        }

        public void Read(XElement data)
        {
            this.ShowPageBorders = XmlUtil.GetXAttributeBoolValue(data, "ShowPageBorders", false);
            this.UseCustomFileNameForPdfExport = XmlUtil.GetXAttributeBoolValue(data, "UseCustomFileNameForPdfExport", false);
            this.UseExpressionForPdfExportFileName = XmlUtil.GetXAttributeBoolValue(data, "UseExpressionForPdfExportFileName", false);
            this.PdfExportFileName = XmlUtil.GetXAttributeValue(data, "PdfExportFileName");
            this.PageSetup = new ReportPageSetup();
            XElement pageSetup = data.Element("PageSetup");
            if (pageSetup != null)
            {
                this.PageSetup.Read(pageSetup);
            }

            // Pages are read one by one and added, so each knows the report while its elements read.
            this.Pages.Clear();
            XElement pages = data.Element("Pages");
            if (pages != null)
            {
                foreach (XElement element in pages.Elements("Page"))
                {
                    ReportPage page = new ReportPage(XmlUtil.GetXAttributeValue(element, "Name"));
                    this.Pages.Add(page);
                    page.Read(element);
                }
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("ShowPageBorders", this.ShowPageBorders),
                XmlUtil.CreateAttribute("UseCustomFileNameForPdfExport", this.UseCustomFileNameForPdfExport),
                XmlUtil.CreateAttribute("UseExpressionForPdfExportFileName", this.UseExpressionForPdfExportFileName),
                XmlUtil.CreateAttribute("PdfExportFileName", this.PdfExportFileName),
                this.PageSetup.Save("PageSetup"),
                this.Pages.Save("Pages"));
        }
    }
}
