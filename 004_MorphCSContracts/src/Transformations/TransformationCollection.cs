/*
 * Keeps a table's transformations in order and chains them: each item's first input is the first
 * output of the item before it, and the head gets an empty placeholder. Every insert or removal
 * reroutes these links, and the XML methods persist one element per transformation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    public class TransformationCollection : Collection<TransformationBase>, IXmlPersistable
    {
        #region Constructors

        public TransformationCollection(ModelObject parent)
        {
            Parent = parent;
        }

        #endregion

        #region Public properties

        private ModelObject parent;

        public ModelObject Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        #endregion

        #region Public methods

        public void AddRange(IEnumerable<TransformationBase> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// The index moves on after each insert, so the items keep their order: inserting [X, Y] at
        /// 1 into [A, B] gives [A, X, Y, B], and InsertItem relinks each step.
        /// </summary>
        public void InsertRange(int index, IEnumerable<TransformationBase> items)
        {
            foreach (var item in items)
            {
                Insert(index, item);
                index++;
            }
        }

        #endregion

        #region Overrides of Collection<TransformationBase>

        /// <summary>
        /// Sets first input of item to the first output of the preceding transformation
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, TransformationBase item)
        {
            item.Parent = Parent;
            // An insert at index 0 into an empty collection is handled here rather than by the
            // append branch, so the item still gets the placeholder input.
            if (index == 0)
            {
                // The InputCount checks matter because the FirstInput setter throws when
                // InputCount is below 1; a DeriveTableTransformation keeps whatever first input it
                // had.
                if (item.InputCount >= 1 && !(item is DeriveTableTransformation))
                {
                    item.FirstInput = TransformationMetaDataset.Empty();
                }
                if (Count > 0)
                {
                    var nextItem = this[0];
                    if (nextItem.InputCount >= 1)
                    {
                        nextItem.FirstInput = item.FirstOutput;
                    }
                }
            }
            else if (index == Count)
            {
                if (item.InputCount >= 1)
                {
                    item.FirstInput = this[Count - 1].FirstOutput;
                }
            }
            else
            {
                if (item.InputCount >= 1)
                {
                    item.FirstInput = this[index - 1].FirstOutput;
                }
                if (this[index].InputCount >= 1)
                {
                    // The item now at this index moves one place down, so it is relinked to read
                    // the inserted item's output.
                    this[index].FirstInput = item.FirstOutput;
                }
            }

            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // Removing the head of a longer list gives the next item a fresh placeholder. Removing
            // the last item changes no links, and a lone item falls through both branches.
            if (index == 0 && index < Count - 1)
            {
                var nextItem = this[index + 1];
                if (nextItem.InputCount > 0)
                {
                    nextItem.FirstInput = TransformationMetaDataset.Empty();
                }
            }
            else if (index < Count - 1)
            {
                // Example: removing B at index 1 from [A, B, C] sets C's first input to A's first
                // output.
                var prior = this[index - 1];
                var nextItem = this[index + 1];
                if (nextItem.InputCount > 0)
                {
                    nextItem.FirstInput = prior.FirstOutput;
                }
            }
            base.RemoveItem(index);
        }

        #endregion

        #region Public methods to serialize/deserialize to/from XML

        public void Read(XElement data)
        {
            foreach (var node in data.Elements())
            {
                var transformation = TransformationBase.Create(node.Name.ToString());
                transformation.Read(node);
                Add(transformation);
            }
        }

        public void ReadReferences(XElement data, Project proj)
        {
            // Nodes are matched to items by position, so this expects the same elements, in the
            // same order, that Read built the collection from.
            int transIndex = 0;
            foreach (var node in data.Elements())
            {
                ((IXmlPersistable)this[transIndex++]).ReadReferences(node, proj);
            }
        }

        public XElement Save(string name)
        {
            var node = new XElement(name);
            foreach (TransformationBase t in this)
            {
                // The runtime type name becomes the element name, which Read passes to
                // TransformationBase.Create.
                node.Add(t.Save(t.GetType().Name));
            }
            return node;
        }

        #endregion
    }
}
