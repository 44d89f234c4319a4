using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The elements of a report page, in drawing order. Adding an element puts it on the page.
    /// Saved as one child element per element, named after its kind (ReportTable, ReportText,
    /// ReportTitle).
    /// </summary>
    public class ReportObjectCollection : Collection<ReportObject>, IXmlPersistable
    {
        public ReportObjectCollection()
        {
        }

        public ReportObjectCollection(ReportPage page)
        {
            this.Page = page;
        }

        /// <summary>
        /// The page's elements in the given order (the report designer sets them in z-order so).
        /// </summary>
        public ReportObjectCollection(ReportPage page, IEnumerable<ReportObject> items)
            : this(page)
        {
            foreach (ReportObject item in items)
            {
                this.Add(item);
            }
        }

        public ReportPage Page { get; set; }

        protected override void InsertItem(int index, ReportObject item)
        {
            item.Page = this.Page;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ReportObject item)
        {
            item.Page = this.Page;
            base.SetItem(index, item);
        }

        /// <summary>
        /// An element of a kind this model does not know is skipped.
        /// </summary>
        public void Read(XElement data)
        {
            this.Clear();
            if (data == null)
            {
                return;
            }

            foreach (XElement element in data.Elements())
            {
                ReportObject item = ReportObject.Create(element.Name.LocalName);
                if (item != null)
                {
                    // Added first, so the element knows its page and module while it reads.
                    this.Add(item);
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
    }
}
