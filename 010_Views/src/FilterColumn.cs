/*
 * Holds one column's filter setting: the column name, an id, a facet type, whether the filter is
 * on and its value text. New instances start disabled with an empty value, and DisplayName
 * combines the name with the facet's description.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Util;

internal sealed class FilterColumn
{
    private Guid id;

    private FilterFacetType filterFacetType;

    private bool isEnabled = false;

    private string columnName = string.Empty;

    private string filterValue = string.Empty;

    public FilterColumn(string columnName, Guid id, FilterFacetType filterFacetType)
    {
        ColumnName = columnName;
        Id = id;
        SetFacetType(filterFacetType);
    }

    public string ColumnName
    {
        get
        {
            return columnName;
        }
        set
        {
            columnName = value;
        }
    }

    public Guid Id
    {
        get { return id; }
        set { id = value; }
    }

    public FilterFacetType GetFacetType()
    {
        return filterFacetType;
    }

    public void SetFacetType(FilterFacetType value)
    {
        filterFacetType = value;
    }

    public string DisplayName
    {
        get
        {
            // Builds the label from the facet's enum description; for example, column Price with
            // description Range gives "Price (Range)".
            return ColumnName + " (" + EnumUtil.GetEnumDescription(GetFacetType()) + ")";
        }
    }

    public string GetFilterValue()
    {
        return filterValue;
    }

    public void SetFilterValue(string value)
    {
        filterValue = value;
    }

    public bool GetIsEnabled()
    {
        return isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        isEnabled = value;
    }
}
