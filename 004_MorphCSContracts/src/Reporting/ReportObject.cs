using System.Xml.Linq;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// An element of a worksheet tab's report. The elements are the report elements of
    /// Morph.CSContracts.PdfReporting (position, size, XML) placed on a tab rather than on a report page;
    /// each kind here derives from its PdfReporting counterpart and adds the tab.
    /// </summary>
    public interface ReportObject
    {
        double Left { get; set; }

        double Top { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        string DisplayName { get; }

        /// <summary>
        /// The tab the element stands on; set when it is added to the tab's report objects.
        /// </summary>
        Tab Tab { get; set; }

        void ReadReferences(bool instantiateBinaryResources = true);

        void Read(XElement data);

        XElement Save(string name);
    }
}
