using System.Xml.Linq;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Filters
{
    /// <summary>
    /// One filter of an analysis view: the column it filters, the width of its panel, the saved state of its
    /// facet (FacetData) and how the facet is shown (PresentationInfo). The selected values of the facet are
    /// written and read only when asked (withValues).
    /// </summary>
    public class Filter
    {
        public string ColumnName { get; set; }

        public int Width { get; set; }

        public FacetSavedStateBase FacetData { get; set; }

        public FacetPresentationInfo PresentationInfo { get; set; }

        public void Read(XElement data, bool withValues)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true, true);
            Width = XmlUtil.GetXAttributeIntValue(data, "Width");
            FacetData = FacetSavedStateBase.ReadItem(data.Element("FacetSavedState"), withValues);
            // the saved facet states keep no field name: theirs is the filter's column (as FilterControl.GetFilter sets it)
            if (FacetData is ISingleFieldSavedState single) single.FieldName = ColumnName;

            PresentationInfo = null;
            var presentation = data.Element("PresentationInfo");
            if (presentation != null)
            {
                // An unknown type name leaves the filter without presentation info.
                PresentationInfo = FacetPresentationInfo.Create(XmlUtil.GetXAttributeValue(presentation, "type", true, false));
                PresentationInfo?.Read(presentation);
            }
        }

        public XElement Save(string name, bool withValues)
        {
            var result = new XElement(name);
            XmlUtil.AddStringAttribute(result, "ColumnName", ColumnName, true);
            XmlUtil.AddAttribute(result, "Width", Width);
            if (FacetData != null)
            {
                result.Add(FacetData.Save(withValues));
            }
            if (PresentationInfo != null)
            {
                var presentation = PresentationInfo.Save("PresentationInfo");
                XmlUtil.AddAttribute(presentation, "type", PresentationInfo.GetType().Name);
                result.Add(presentation);
            }
            return result;
        }

        /// <summary>
        /// A copy with its own facet state and presentation info.
        /// </summary>
        public Filter Clone()
        {
            return new Filter
            {
                ColumnName = ColumnName,
                Width = Width,
                FacetData = FacetData?.SpecificClone(),
                PresentationInfo = PresentationInfo?.Clone(),
            };
        }
    }
}
