using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The page setup of one report page: the report's own (UseReportPageSetup, the default) or the orientation and
    /// margin set here. Saved with the attribute UseReportPageSetup as well.
    /// </summary>
    public class PageSetup : PageSetupBase
    {
        public bool UseReportPageSetup { get; set; } = true;

        public override void Read(XElement data)
        {
            base.Read(data);
            this.UseReportPageSetup = XmlUtil.GetXAttributeBoolValue(data, "UseReportPageSetup", true);
        }

        public override XElement Save(string name)
        {
            XElement element = base.Save(name);
            element.Add(XmlUtil.CreateAttribute("UseReportPageSetup", this.UseReportPageSetup));
            return element;
        }
    }
}
