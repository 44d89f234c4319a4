/*
 * Describes a named command parameter that owns one value object, and an observable list of such
 * parameters. Clone on a parameter clones its value as well, and Clone on the list clones each
 * parameter. A copied list therefore shares no parameter or value objects with its source.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Morph.CSContracts.Catalog;
using System.Collections.ObjectModel;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog.Commands
{
    public class CatalogItemCommandParameter
    {
        public CatalogItemCommandParameter()
        {
            // Even the parameterless constructor creates a value, so Value is null only if it is
            // later set to null.
            Value = new CatalogItemCommandParameterValue();
        }

        public CatalogItemCommandParameter(CatalogItemCommandParameterValueType type)
        {
            Value = new CatalogItemCommandParameterValue(type);
        }

        private CatalogItemCommandParameterValue _value;

        private string _parameterName = string.Empty;

        public string ParameterName
        {
            get { return _parameterName; }
            set
            {
                _parameterName = value;

            }
        }

        public CatalogItemCommandParameterValue Value
        {
            get { return _value; }
            set
            {
                _value = value;

            }
        }

        public CatalogItemCommandParameter Clone()
        {
            // The value created by the parameterless constructor is replaced by a clone of this
            // Value, which carries the type along; Value must not be null here.
            return new CatalogItemCommandParameter() { ParameterName = this.ParameterName, Value = this.Value.Clone() };
        }
    }

    public class CatalogItemCommandParameterCollection : ObservableCollection<CatalogItemCommandParameter>
    {
        public CatalogItemCommandParameterCollection() { }

        /// <summary>
        /// Items are added one at a time, in the order the sequence gives them.
        /// </summary>
        public CatalogItemCommandParameterCollection(IEnumerable<CatalogItemCommandParameter> items)
        {
            foreach (CatalogItemCommandParameter item in items)
            {
                this.Add(item);
            }
        }

        public CatalogItemCommandParameterCollection Clone()
        {
            return new CatalogItemCommandParameterCollection(this.Select((item) => { return item.Clone(); }));
        }
    }
}
