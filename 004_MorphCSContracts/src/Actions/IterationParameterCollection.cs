/*
 * Keeps iteration parameters for XML persistence through the base collection, which is given
 * 'iterationParameter' as its element name. It exposes their names and the list columns they refer
 * to, and clones every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    public class IterationParameterCollection : XmlPersistableCollection<IterationParameter>
    {
        #region Constructors
        public IterationParameterCollection()
        { }

        public IterationParameterCollection(IEnumerable<IterationParameter> items)
        {
            AddRange(items);
        }

        #endregion Constructors

        #region Properties

        public IEnumerable<string> ParameterNames
        {
            get
            {
                // This is a deferred query, so the names reflect the collection at enumeration
                // time, not at the property call.
                return (from item in this
                        select item.ParameterName);
            }
        }
        #endregion Properties

        #region Methods
        public void CollectParameterNames(List<string> names)
        {
            // Collects only List-typed values and adds the column text in Value.Value, not
            // ParameterName. The caller's list is appended to without clearing or de-duplication.
            foreach (var item in this.Where(item => item.Value.Type == TypifiedTextType.List))
            {
                names.Add(item.Value.Value);
            }
        }

        #endregion Methods

        protected override string ElementName
        {
            get { return "iterationParameter"; }
        }

        public IterationParameterCollection Clone()
        {
            // Clones each item, so the copy can change without affecting these parameters.
            return new IterationParameterCollection((from sif in this select sif.Clone()));
        }
    }
}
