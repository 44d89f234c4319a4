/*
 * Holds an analysis view's filters, columns, sort descriptions, layout mode and analysis objects,
 * and saves and loads them as one XML element. Read runs a converter over the element, then reads
 * each optional section, and finishes by letting the objects resolve references. Save writes only
 * the non-empty sections and stamps the current view and application versions. The view and its
 * object collection point at each other, and the AnalysisObjects setter keeps that link.
 */
using Morph.CSContracts.Filters;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Analysis
{
    public class AnalysisView
    {
        FilterCollection filtersValue = new FilterCollection();
        AnalysisColumnCollection columnsValue = new AnalysisColumnCollection();
        AnalysisObject selectedAnalysisObjectValue;
        SortDescriptionCollection sortDescriptionsValue = new SortDescriptionCollection();
        AnalysisViewLayoutMode layoutModeValue = AnalysisViewLayoutMode.Filters;
        Table tableValue;
        string versionValue = string.Empty;
        string appVersionValue = string.Empty;
        AnalysisObjectCollection analysisObjectsValue;

        /// <summary>
        /// Binds a fresh object collection to this view, so any object added to it gets this view
        /// as its owner.
        /// </summary>
        public AnalysisView()
        {
            AnalysisObjects = new AnalysisObjectCollection(this);
        }

        /// <summary>
        /// Sets only Table; the object collection is left unset here.
        /// </summary>
        public AnalysisView(Table table)
        {
            Table = table;
        }

        public FilterCollection Filters
        {
            get { return filtersValue; }
            set { filtersValue = value; }
        }

        public AnalysisColumnCollection Columns
        {
            get { return columnsValue; }
            set { columnsValue = value; }
        }

        public AnalysisObject SelectedAnalysisObject
        {
            get { return selectedAnalysisObjectValue; }
            set { selectedAnalysisObjectValue = value; }
        }

        public SortDescriptionCollection SortDescriptions
        {
            get { return sortDescriptionsValue; }
            set { sortDescriptionsValue = value; }

        }

        public AnalysisViewLayoutMode LayoutMode
        {
            get { return layoutModeValue; }
            set { layoutModeValue = value; }
        }

        public Table Table
        {
            get { return tableValue; }
            set { tableValue = value; }
        }

        public string Version
        {
            get { return versionValue; }
            private set { versionValue = value; }
        }

        public string AppVersion
        {
            get { return appVersionValue; }
            private set { appVersionValue = value; }
        }

        /// <summary>
        /// Points the assigned collection back at this view. Items already in that collection keep
        /// the view they had.
        /// </summary>
        public AnalysisObjectCollection AnalysisObjects
        {
            get { return analysisObjectsValue; }
            set
            {
                analysisObjectsValue = value;
                analysisObjectsValue.AnalysisView = this;
            }
        }

        public void Read(XElement data, bool withFilterValues = false)
        {
            // Runs before anything is read, receiving the element, the current view version as an
            // integer and an empty list, so the reads below see the element as the converter
            // leaves it.
            Morph.Converters.AnalysisView.AnalysisViewConverter.Convert(
                data,
                Convert.ToInt32(ContractsUtil.GetAnalysisViewVersion()),
                new List<string>());


            // These record what the element carried; Save ignores them and writes the current
            // values instead.
            Version = XmlUtil.GetXAttributeValue(data, "version");
            AppVersion = XmlUtil.GetXAttributeValue(data, "appVersion");

            if (data.Element("Filters") != null)
            {
                Filters.Read(data.Element("Filters"), withFilterValues);
            }
            if (data.Element("Columns") != null)
            {
                Columns.Read(data.Element("Columns"));
            }
            // Objects are replaced only when this section exists. Without it, the existing objects
            // and the selection are kept.
            if (data.Element("AnalysisObjects") != null)
            {
                AnalysisObjects.Clear();
                AnalysisObjects.Read(data.Element("AnalysisObjects"));

                // Resolved by name after loading. A name with no matching object sets the
                // selection to null.
                string selectedAnalysisObjectName = XmlUtil.GetXAttributeValue(data, "selectedAnalysisObject");
                if (!string.IsNullOrEmpty(selectedAnalysisObjectName))
                {
                    SelectedAnalysisObject = AnalysisObjects.FindByKey(selectedAnalysisObjectName);
                }
            }
            if (data.Element("SortDescriptions") != null)
            {
                SortDescriptions.Read(data.Element("SortDescriptions"));
            }

            // Filters is passed as the fallback layout mode.
            LayoutMode = XmlUtil.GetXAttributeEnumValue(data, "layoutMode", AnalysisViewLayoutMode.Filters);

            // Runs last so that each object can refer to any other object already loaded.
            AnalysisObjects.ReadReferences();
        }

        public XElement Save(string name, bool withFilterValues = false)
        {
            XElement result = new XElement(name);
            result.Add(XmlUtil.CreateAttribute("version", ContractsUtil.GetAnalysisViewVersion()));
            result.Add(XmlUtil.CreateAttribute("appVersion", AppUtil.GetApplicationVersionString()));

            if (HasFilters)
            {
                result.Add(Filters.Save("Filters", withFilterValues));
            }
            if (HasColumns)
            {
                result.Add(Columns.Save("Columns"));
            }
            if (HasAnalysisObjects)
            {
                result.Add(AnalysisObjects.Save("AnalysisObjects"));

                // The selection is written only alongside the objects, which matches Read: it
                // resolves the selection only when the objects section is present.
                if (SelectedAnalysisObject != null)
                {
                    result.Add(XmlUtil.CreateAttribute("selectedAnalysisObject", SelectedAnalysisObject.Name));
                }
            }
            if (HasSortDescriptions)
            {
                result.Add(SortDescriptions.Save("SortDescriptions"));
            }
            result.Add(XmlUtil.CreateAttribute("layoutMode", LayoutMode));
            return result;
        }


        public AnalysisView Clone()
        {
            // Table, Version, AppVersion and the selection are not copied. The collection made by
            // the parameterless constructor is replaced by clones bound to the new view.
            AnalysisView clone = new AnalysisView { Filters = Filters.Clone(), Columns = Columns.Clone(), SortDescriptions = SortDescriptions.Clone(), LayoutMode = LayoutMode };
            clone.AnalysisObjects = AnalysisObjects.Clone(clone);
            return clone;
        }

        public bool IsEmpty { get { return !HasFilters && !HasAnalysisObjects && !HasSortDescriptions && !HasColumns; } }

        /// <summary>
        /// Each of these is false when its collection is null or empty; IsEmpty is true only when
        /// all four are false.
        /// </summary>
        public bool HasFilters { get { return !CollectionUtil.IsListNullOrEmpty(Filters); } }
        public bool HasColumns { get { return !CollectionUtil.IsListNullOrEmpty(Columns); } }
        public bool HasAnalysisObjects { get { return !CollectionUtil.IsListNullOrEmpty(AnalysisObjects); } }
        public bool HasSortDescriptions { get { return !CollectionUtil.IsListNullOrEmpty(SortDescriptions); } }


        public static bool IsNullOrEmpty(AnalysisView analysisView)
        {
            return analysisView == null || analysisView.IsEmpty;
        }

        public static AnalysisView ForSingleAnalysisObject(AnalysisObject analysisObject)
        {
            if (analysisObject == null) { throw new ArgumentNullException("analysisObject"); }
            // The collection initializer adds to the collection built by the constructor, so the
            // object is bound to the new view.
            return new AnalysisView { AnalysisObjects = { analysisObject }, SelectedAnalysisObject = analysisObject };
        }



    }
}
