/*
 * An ordered list of OData filters persisted under a custom-filters element; it can validate every
 * filter into one error collection and clone each filter into a new collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions
{
    public class ODataFilterCollection : XmlPersistableCollection<ODataFilter>
    {
        public ODataFilterCollection() { }

        public ODataFilterCollection(IEnumerable<ODataFilter> items)
        {
            AddRange(items);
        }

        protected override string ElementName => "custom-filters";

        /// <summary>
        /// Raises a Reset change notification without changing any items, so listeners reload the
        /// whole list.
        /// </summary>
        public void Refresh()
        {
            OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Errors from every filter are added to the same collection, and group filters add none of
        /// their own.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset mds)
        {
            foreach (var customFilter in this)
            {
                customFilter.ValidateProperties(res, parameters, mds);
            }
        }

        /// <summary>
        /// Each filter is copied through ODataFilter.Clone, so nested group lists stay shared with
        /// the originals.
        /// </summary>
        public ODataFilterCollection Clone()
        {
            return new(this.Select(f => f.Clone()));
        }
    }
}
