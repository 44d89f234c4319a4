/*
 * Holds a Tableau filter's name, its values and its type hint, with setters that only this class
 * can use. Create copies a TableauAssetFilter and splits its Value by Separator when
 * MultipleValues is set. WithValues returns a new instance with the same name and type hint but
 * different values.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using System;

namespace Morph.DataDrivers.Tableau
{
    public class AppliedFilter
    {
        private string name;
        private string[] values;
        private TableauFilterTypeHint typeHint;
        public AppliedFilter() { }

        public string Name { get => name; private set => name = value; }
        public string[] Values { get => values; private set => values = value; }
        public TableauFilterTypeHint TypeHint { get => typeHint; private set => typeHint = value; }

        public static AppliedFilter Create(TableauAssetFilter filter)
        {
            AppliedFilter appliedFilter = new AppliedFilter();
            appliedFilter.Name = filter.Name;
            // StringSplitOptions.None keeps empty entries, so Value "a;b;;c" with Separator ";"
            // gives four values: "a", "b", "" and "c".
            appliedFilter.Values = filter.MultipleValues 
                ? filter.Value.Split(new string[] { filter.Separator }, StringSplitOptions.None) 
                : new string[] { filter.Value };
            appliedFilter.TypeHint = filter.TypeHint;

            return appliedFilter;
        }

        public AppliedFilter WithValues(string[] newValues)
        {
            AppliedFilter appliedFilter = new AppliedFilter();
            appliedFilter.Name = Name;
            // The given array is stored as the same reference, and the original filter is left
            // unchanged.
            appliedFilter.Values = newValues;
            appliedFilter.TypeHint = TypeHint;
            return appliedFilter;
        }
    }
}
