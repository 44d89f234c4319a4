/*
 * Creates a TableBuilder from a table name and a Dataset after checking that the name is non-empty
 * and that the dataset is present with a non-zero Width. Create fills every field: the schema
 * range derived from the dataset with its header, one TableColumn per field, and default
 * ParserOptions. It also leaves the builder unfinalized. The setters are private, so code outside
 * the class cannot change these values after Create.
 */
using System;
using System.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

internal sealed class TableBuilder
{
    private string tableName;
    private CellRange schema;
    private bool isFinalized;
    private TableColumn[] columns;
    private ParserOptions writer;

    public string GetTableName()
    {
        return tableName;
    }

    private void SetTableName(string value)
    {
        tableName = value;
    }

    public CellRange GetSchema()
    {
        return schema;
    }

    private void SetSchema(CellRange value)
    {
        schema = value;
    }

    public bool IsFinalized()
    {
        return isFinalized;
    }

    private void SetFinalized(bool value)
    {
        isFinalized = value;
    }

    public TableColumn[] GetColumns()
    {
        return columns;
    }

    private void SetColumns(TableColumn[] value)
    {
        columns = value;
    }

    public ParserOptions GetWriter()
    {
        return writer;
    }

    private void SetWriter(ParserOptions value)
    {
        writer = value;
    }

    public static TableBuilder Create(string tableName, Dataset dataset)
    {
        StringUtil.EnsureNonEmptyStringArgument(tableName, StringResolver.Lookup(-1523344419));
        if (dataset is null)
        {
            throw new ArgumentNullException(StringResolver.Lookup(-1523381353));
        }
        // A dataset with zero width is rejected here, before any builder is allocated.
        if (dataset.Width == 0)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523381366), StringResolver.Lookup(-1523381393));
        }

        var builder = new TableBuilder();
        builder.SetTableName(tableName);
        builder.SetSchema(CellRange.FromDatasetWithHeader(dataset));
        builder.SetFinalized(false);
        // Column indexes are 1-based strings by field position, so fields named a and b become
        // columns ("1", "a") and ("2", "b"); each name also goes through the TableColumn
        // constructor's non-empty check.
        builder.SetColumns(dataset.Fields
            .Select((field, index) => new TableColumn((index + 1).ToString(), field.Name))
            .ToArray());
        builder.SetWriter(ParserOptions.CreateDefault());
        return builder;
    }

    internal sealed class TableColumn
    {
        private string index;
        private string name;

        /// <summary>
        /// Both values are checked as non-empty before either one is stored.
        /// </summary>
        public TableColumn(string index, string name)
        {
            StringUtil.EnsureNonEmptyStringArgument(index, StringResolver.Lookup(-1523344070));
            StringUtil.EnsureNonEmptyStringArgument(name, StringResolver.Lookup(-1523381344));
            SetIndex(index);
            SetName(name);
        }

        public string GetIndex()
        {
            return index;
        }

        private void SetIndex(string value)
        {
            index = value;
        }

        public string GetName()
        {
            return name;
        }

        private void SetName(string value)
        {
            name = value;
        }
    }
}
