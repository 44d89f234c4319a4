/*
 * Keeps call parameter pairs for XML persistence through the base collection, which is given
 * 'pair' as its element name. It also lists their names and referenced parameters, and clones
 * every pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    public class CallParameterPairCollection : XmlPersistableCollection<CallParameterPair>
    {
        #region Constructors
        public CallParameterPairCollection()
        { }

        public CallParameterPairCollection(IEnumerable<CallParameterPair> items)
        {
            AddRange(items);
        }

        #endregion Constructors

        #region Properties

        public IEnumerable<string> ParameterNames1
        {
            get
            {
                // This is a deferred query, so it reflects the collection's contents when it is
                // enumerated.
                return (from item in this
                        select item.ParameterName);
            }
        }
        #endregion Properties
        #region Methods
        public void CollectParameterNames(List<string> names)
        {
            // Adds only Parameter-typed values, taking TypifiedText.Value rather than
            // ParameterName. The caller's list is appended to without clearing, and duplicates are
            // kept.
            foreach (var item in this.Where(item => item.TypifiedText.Type == TypifiedTextType.Parameter))
            {
                names.Add(item.TypifiedText.Value);
            }
        }

        #endregion Methods

        protected override string ElementName
        {
            get { return "pair"; }
        }

        public CallParameterPairCollection Clone()
        {
            // Each pair is cloned individually, so the new collection shares no pair objects with
            // this one.
            return new CallParameterPairCollection((from sif in this select sif.Clone()));
        }
    }
}
