using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// The report elements of a worksheet tab, in drawing order. Adding an element puts it on the tab. Saved as
    /// one child element per element, named after its kind (ReportModelObject, ReportTable, ReportChart,
    /// ReportText, ReportTitle, ReportImage).
    /// </summary>
    public class ReportObjectCollection : Collection<ReportObject>, IXmlPersistable
    {
        public ReportObjectCollection(Tab tab)
        {
            Tab = tab;
        }

        public Tab Tab { get; set; }

        protected override void InsertItem(int index, ReportObject item)
        {
            item.Tab = Tab;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ReportObject item)
        {
            item.Tab = Tab;
            base.SetItem(index, item);
        }

        public void ReadReferences()
        {
            foreach (ReportObject item in this)
            {
                item.ReadReferences();
            }
        }

        /// <summary>
        /// An element of a kind this model does not know is skipped.
        /// </summary>
        public void Read(XElement data)
        {
            Clear();
            if (data == null)
                return;

            foreach (XElement element in data.Elements())
            {
                ReportObject item = Create(element.Name.LocalName);
                if (item != null)
                {
                    // Added first, so the element knows its tab while it reads.
                    Add(item);
                    item.Read(element);
                }
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);
            foreach (ReportObject item in this)
            {
                result.Add(item.Save(item.GetType().Name));
            }
            return result;
        }

        private static ReportObject Create(string kind)
        {
            switch (kind)
            {
                case nameof(ReportModelObject):
                    return new ReportModelObject();
                case nameof(ReportTable):
                    return new ReportTable();
                case nameof(ReportChart):
                    return new ReportChart();
                case nameof(ReportText):
                    return new ReportText();
                case nameof(ReportTitle):
                    return new ReportTitle();
                case nameof(ReportImage):
                    return new ReportImage();
                default:
                    return null;
            }
        }
    }
}
