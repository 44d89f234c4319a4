using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Encapsulates a collection of asset parameters
    /// </summary>
    public class AssetParameterCollection : XmlPersistableCollection<AssetParameter>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AssetParameterCollection()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AssetParameterCollection(IEnumerable<AssetParameter> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// XML tag when serializing this object
        /// </summary>
        protected override string ElementName => "assetParameters";

        /// <summary>
        /// Collects variables used, as required for correct parameter use recognition inside actions
        /// </summary>
        /// <param name="parameterNames">List of parameters to fill in</param>
        public void CollectParameterNames(List<string> parameterNames)
        {
            foreach (var i in this)
            {
                if (i.Type == AssetParameterType.Parameter)
                {
                    // Value is added as given, so duplicates or empty names can appear in the
                    // list.
                    parameterNames.Add(i.Value);
                }
            }
        }

        /// <summary>
        /// Collects columns used so the action can correctly validate accompanying non-existing column references
        /// </summary>
        /// <param name="columnNames">List of columns to fill in</param>
        public void CollectColumnNames(List<string> columnNames)
        {
            foreach (var i in this)
            {
                if (i.Type == AssetParameterType.FirstValue)
                {
                    // Value is added as given; empty column names are not filtered.
                    columnNames.Add(i.Value);
                }
            }
        }

        /// <summary>
        /// Properties validation
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            foreach (var i in this)
            {
                i.ValidateProperties(res, parameters, metaDataset);
            }

            // Duplicates are reported once per name, after each item's own checks, e.g. names a,
            // a, b produce "Duplicate asset parameter 'a'".
            var duplicates = GetDuplicates();
            if (duplicates.Any())
            {
                var message = string.Format("Duplicate asset parameter{0} '{1}'", duplicates.Count == 1 ? string.Empty : "s", string.Join(", ", duplicates.Select(d => d.Name)));
                res.Add(message);
            }
        }

        /// <summary>
        /// Clones this asset parameter collection
        /// </summary>
        public AssetParameterCollection Clone() => new AssetParameterCollection(this.Select(i => i.Clone()));

        /// <summary>
        /// Obtains any duplicates by asset parameter name
        /// </summary>
        public AssetParameterCollection GetDuplicates() => new AssetParameterCollection(this.GroupBy(pair => pair.Name).Where(grp => grp.Count() > 1).Select(pair => pair.First()));

        /// <summary>
        /// Loads an asset parameter by name (case sensitive; returns null if not found)
        /// </summary>
        public AssetParameter FindByName(string name) => this.FirstOrDefault(p => p.Name == name);
    }
}
