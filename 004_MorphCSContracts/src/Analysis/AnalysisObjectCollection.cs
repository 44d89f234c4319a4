/*
 * Keeps analysis objects keyed by Name, rejects duplicates, and binds each item to the
 * collection's AnalysisView while it is a member. Read rebuilds the collection from child elements
 * whose tag is the class name, and Save writes each item under its class name, so the two
 * round-trip. ReadReferences runs once every item is in place. Helpers add charts and cross-tables
 * under generated unique names.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Morph.CSContracts.Analysis
{
    public class AnalysisObjectCollection : KeyedCollection<string, AnalysisObject>, IXmlPersistable
    {
        AnalysisView analysisViewValue;

        public AnalysisObjectCollection() { }
        public AnalysisObjectCollection(AnalysisView analysisView) { AnalysisView = analysisView; }
        public AnalysisObjectCollection(IEnumerable<AnalysisObject> items) : this(null, items) { }
        public AnalysisObjectCollection(AnalysisView analysisView, IEnumerable<AnalysisObject> items) : this(analysisView)
        {
            foreach (var item in items) { Add(item); }
        }

        public AnalysisView AnalysisView
        {
            get { return analysisViewValue; }
            set { analysisViewValue = value; }
        }

        protected override string GetKeyForItem(AnalysisObject item)
        {
            return item.Name;
        }

        public IEnumerable<string> Names { get { return this.Select(x => x.Name); } }


        /// <summary>
        /// The null check comes first so that a null or missing key gives null instead of an
        /// exception from Contains or the indexer.
        /// </summary>
        public AnalysisObject FindByKey(string key)
        {
            if (key == null || !Contains(key))
            {
                return null;
            }

            return base[key];
        }

        public bool KeyExists(string key)
        {
            return Contains(key);
        }

        /// <summary>
        /// Every add and insert passes through here, including Read and the constructors, so a
        /// duplicate name throws before the item is bound to this view.
        /// </summary>
        protected override void InsertItem(int index, AnalysisObject item)
        {
            if (Contains(item.Name))
            {
                throw new Exception("Object with the same name already exists.");
            }
            item.AnalysisView = AnalysisView;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Remove and RemoveAt come through here, but Clear goes through ClearItems and does not
        /// unbind items.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            this[index].AnalysisView = null;
            base.RemoveItem(index);
        }

        /// <summary>
        /// Setting Name alone leaves the lookup under the old key. ChangeItemKey re-keys the item
        /// and throws if the item is not in this collection or the new key is taken.
        /// </summary>
        public void ChangeKey(AnalysisObject item, string newKey)
        {
            this.ChangeItemKey(item, newKey);
        }

        /// <summary>
        /// newIndex counts positions after the removal. The item is unbound and then rebound to the
        /// view along the way.
        /// </summary>
        public void MoveItem(AnalysisObject item, int newIndex)
        {
            this.Remove(item);
            this.Insert(newIndex, item);
        }



        public AnalysisChart AddChart()
        {
            AnalysisChart chart = new AnalysisChart { Name = GetNewObjectName("Chart") };
            Add(chart);
            return chart;
        }

        public AnalysisCrossTable AddCrossTable()
        {
            AnalysisCrossTable crossTable = new AnalysisCrossTable { Name = GetNewObjectName("CrossTable") };
            Add(crossTable);
            return crossTable;
        }

        /// <summary>
        /// Tries suffixes 1, 2, 3 and so on, and returns the first unused key. With "Chart 1" and
        /// "Chart 2" taken, "Chart" gives "Chart 3"; with only "Chart 2" taken, it gives "Chart 1".
        /// </summary>
        public string GetNewObjectName(string name)
        {
            int number = 1;
            string nameSuffix = " " + number;
            while (true)
            {
                string newName = name + nameSuffix;
                if (!KeyExists(newName))
                {
                    return newName;
                }
                number++;
                nameSuffix = " " + number;
            }
        }

        public void ReadReferences()
        {
            foreach (AnalysisObject item in this)
            {
                item.ReadReferences();
            }
        }

        /// <summary>
        /// An unknown tag makes Create throw, and a repeated name makes InsertItem throw; either
        /// way the items read so far stay in the collection.
        /// </summary>
        public void Read(XElement data)
        {
            Clear();
            foreach (XElement elementData in data.Elements())
            {
                AnalysisObject item = AnalysisObject.Create(elementData.Name.ToString());
                item.Read(elementData);
                Add(item);
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);
            foreach (AnalysisObject item in this)
            {
                result.Add(item.Save(item.GetType().Name));
            }
            return result;
        }

        public AnalysisObjectCollection Clone(AnalysisView analysisView)
        {
            return new AnalysisObjectCollection(analysisView, this.Select(x => x.Clone()));
        }
    }
}
