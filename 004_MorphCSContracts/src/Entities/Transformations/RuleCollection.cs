using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Implements a collection of Rule instances.
    /// </summary>
    public class RuleCollection : XmlPersistableCollection<Rule>
    {
        /// <summary>
        /// Creates an empty collection of Rules.
        /// </summary>
        public RuleCollection()
        {
        }

        /// <summary>
        /// Creates a collection of specific Rules.
        /// </summary>
        /// <param name="items">Collection of rules.</param>
        public RuleCollection(IEnumerable<Rule> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Returns name of the element within collection.
        /// </summary>
        protected override string ElementName
        {
            get
            {
                return Captions.RuleCollection_ElementName;
            }
        }

        /// <summary>
        /// Checks if properties are valid.
        /// </summary>
        /// <param name="res">Error collection.</param>
        public void ValidateProperties(ErrorCollection res)
        {
            if (!this.Any())
            {
                res.Add(Captions.RuleEmpty);
            }
            foreach (Rule el in this)
            {
                el.ValidateProperties(res);
            }

            // Duplicates are rows with the same condition string and the same Then value and type.
            // The comparison is exact and case-sensitive.
            var dups = GetDuplicates();
            if (dups.Any())
            {
                // The plural caption is chosen by the number of distinct duplicated rows, not by
                // the total number of copies.
                var message = string.Format(Captions.RuleCollection_ErrorsFound, dups.Count == 1 ? Captions.RuleLine : Captions.RuleLines, dups.ToCommaDelimitedString());
                res.Add(message);
            }
        }

        /// <summary>
        /// Creates a copy of the collection.
        /// </summary>
        /// <returns>New copy of collection.</returns>
        public RuleCollection Clone()
        {
            // Deep copy. Each rule clones its own Then expression.
            return new RuleCollection(this.Select(p => p.Clone()));
        }

        /// <summary>
        /// Provides a list of duplicate rows
        /// </summary>
        /// <returns>List will rules that are duplicate</returns>
        public RuleCollection GetDuplicates()
        {
            // Returns one representative per duplicate group. For example, three identical rows
            // yield a single entry.
            return new RuleCollection(this.GroupBy(p => Tuple.Create(p.If, p.Then.Value, p.Then.Type))
                                          .Where(g => g.Count() > 1)
                                          .Select(g => g.FirstOrDefault()));
        }
        
    }
}
