using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The page setup of the whole report: the paper size (Letter by default) beside the orientation and margin
    /// that the pages take unless they set their own. Saved with the attribute Size as well.
    /// </summary>
    public class ReportPageSetup : PageSetupBase
    {
        public PageSize Size { get; set; } = PageSize.Letter;

        public override void Read(XElement data)
        {
            base.Read(data);
            this.Size = XmlUtil.GetXAttributeEnumValue(data, "Size", PageSize.Letter);
        }

        public override XElement Save(string name)
        {
            XElement element = base.Save(name);
            element.Add(XmlUtil.CreateAttribute("Size", this.Size));
            return element;
        }
    }
}
