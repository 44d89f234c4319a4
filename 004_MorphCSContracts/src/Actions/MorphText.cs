namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Names and texts of the replace-columns, roll-up and retrieve-catalog-item steps and of ReplaceSet. The
    /// Prop* and CellSetCell members are XML names (Save writes and ReadOverride reads under the same constant,
    /// so they must stay valid XML names), and the Prop* ones also label the properties in validation messages;
    /// the Desc* and Doc* members are description and documentation texts.
    /// </summary>
    public static class MorphText
    {
        // XML names, also property labels.
        public const string CellSetCell = "Pair";
        public const string PropCell = "Cell";
        public const string PropValue = "Value";
        public const string PropColumns = "Columns";
        public const string PropColumnName = "ColumnName";
        public const string PropPrimaryKeyName = "PrimaryKeyColumnName";
        public const string PropParentKeyName = "ParentKeyColumnName";
        public const string PropAmountsColumnName = "AmountsColumnName";
        public const string PropNewColumnName = "NewColumnName";
        public const string PropLoadOption = "ResultType";
        public const string PropItemType = "ItemType";
        public const string PropTargetPath = "ItemPath";
        public const string PropParameters = "Parameters";
        public const string CommonPropFilePath = "FilePath";
        public const string PropDestinationFilePath = "Destination file";

        // Labels of a path or parameter in descriptions.
        public const string PropertyTypePath = "path";
        public const string PropertyTypeParameter = "parameter ";
        public const string PropertyTypeParameterName = "column ";

        // ReplaceColumnsAction.
        public const string NoColumns = "No columns are specified.";
        public const string DescReplaceColumnsBegin = "Replace ";
        public const string DescColumnWith = " with ";
        public const string DescColumnAnd = " and ";
        public const string DescColumnAndCommaBetween = ", ";
        public const string DescColumnCommaOtherColumns = " and other columns: ";
        public const string DescNoColumns = ": no columns";
        public const string DocDocumentationActionReplace = "Replace values in the following columns with the results of the expressions:";
        public const string DocColumnName = "Column";
        public const string DocColumnExpression = "Expression";

        // RollUpAction.
        public const string DescRollUp = "Roll up ";
        public const string DocDocumentationActionRollUp = "Roll up the amounts in ";
        public const string DocRollUpDescriptionQualify = " along the hierarchy where ";
        public const string DocRollUpDescriptionPkReference = " is the key of a row and ";
        public const string DocRollUpDescriptionWriteResultToSameNamed = " Write the result into the same column.";
        public const string DocRollUpDescriptionWriteResultToNewColumn = " Write the result into the new column ";
        public const string DocEnd = ".";

        // RetrieveCatalogItemAction.
        public const string DescRetrieveCatalogItemBegin = "Retrieve the catalog item ";
        public const string DescRetrieveCatalogItemEnd = "";
        public const string DescOutputFilePath = "File";
        public const string DocRetrieveCatalogItemProcessingStarts = "Retrieve the catalog item ";
        public const string DocRetrieveCatalogItemDatasetProcessingEnd = " as a dataset and return it as the step's result";
        public const string DocRetrieveCatalogItemDatasetSaveTo = " as a dataset and save it to ";
        public const string DocRetrieveCatalogItemFileProcessingEnd = " as a file and return it as the step's result";
        public const string DocRetrieveCatalogItemFileSaveTo = " as a file and save it to ";
        public const string DocRetrieveCatalogItemUrlProcessingEnd = " as a URL";
        public const string DocText = ".";
        public const string DocRetrieveCatalogItemParameters = "With the following parameters:";
        public const string DocColumnParameter = "Parameter";
        public const string DocColumnValue = "Value";
        public const string DocValueEmpty = "(empty)";
    }
}
