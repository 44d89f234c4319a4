/*
 * Keeps a table's steps in order and chained: each step's first input is the previous step's first
 * output. Insert and remove relink the neighbours before the underlying list changes, and every
 * inserted step takes the collection's Parent. Read creates steps from element names through
 * TransformationBase.Create. ReadReferences must then get the same XML, because it pairs elements
 * with steps by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    public class TransformationCollection : Collection<TransformationBase>, IXmlPersistable
    {
        public TransformationCollection(ModelObject parent)
        {
            this.Parent = parent;
        }

        public ModelObject Parent { get; set; }

        /// <summary>
        /// Add many transforamtions at once.
        /// </summary>
        /// <param name="items"></param>
        public void AddRange(IEnumerable<TransformationBase> items)
        {
            foreach (TransformationBase t in items)
                this.Add(t);
        }

        /// <summary>
        /// Add many transforamtions at once.
        /// </summary>
        /// <param name="items"></param>
        public void InsertRange(int index, IEnumerable<TransformationBase> items)
        {
            foreach (TransformationBase t in items)
            {
                // The index advances so the items keep their order: inserting [a, b] at 2 puts a
                // at 2 and b at 3.
                this.Insert(index, t);
                index += 1;
            }
        }

        protected override void InsertItem(int index, TransformationBase item)
        {
            item.Parent = this.Parent;

            // In an empty list nothing is linked, so the first step keeps whatever input it had.
            if (this.Count > 0)
            {
                // Appending feeds the new step from the last step's output.
                if (index == this.Count)
                    item.FirstInput = this.Last().FirstOutput;
                else
                {
                    if (index > 0)
                        item.FirstInput = this[index - 1].FirstOutput;
                    // The step now at index shifts to index + 1 and is fed by the new step.
                    // Inserting X at 1 into [A, B] gives X.FirstInput = A's output and
                    // B.FirstInput = X's output.
                    this[index].FirstInput = item.FirstOutput;
                }
            }

            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // Any removal with a following step relinks it; after removing the first step, the new
            // first step takes over the removed step's input.
            if (index < this.Count - 1)
            {
                if (index > 0)
                {
                    // Removing B from [A, B, C] feeds C from A's output; removing the last step
                    // relinks nothing.
                    TransformationBase transform = this[index - 1];
                    this[index + 1].FirstInput = transform.FirstOutput;
                }
                else
                    this[index + 1].FirstInput = this[index].FirstInput;
            }

            base.RemoveItem(index);
        }

        public void Read(XElement data)
        {
            // Element names must be class names in this namespace; Save writes GetType().Name, so
            // the two match.
            foreach (XElement tr in data.Elements())
            {
                TransformationBase transform;
                transform = TransformationBase.Create(tr.Name.ToString());
                transform.Read(tr);
                this.Add(transform);
            }
        }

        public void ReadReferences(XElement data, Project proj)
        {
            int counter = 0;
            foreach (XElement tr in data.Elements())
                this[counter++].ReadReferences(tr, proj);
        }

        public XElement Save(string name)
        {
            XElement data = new XElement(name);
            foreach (TransformationBase t in this)
            {
                data.Add(t.Save(t.GetType().Name));
            }
            return data;
        }
    }
}
