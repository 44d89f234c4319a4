namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names and texts of the import commands of the OData and Dataverse import actions (entities,
    /// entity, entity attributes).
    /// </summary>
    public static partial class Resources
    {
        public const string EntityElementText = "Entity";
        public const string EntityTypeText = "EntityType";
        public const string ODataFiltersText = "ODataFilters";
        public const string AttributeCollectionsText = "AttributeCollections";
        public const string ImportSelectedColumnsText = "ImportSelectedColumns";
        public const string ImportOnlyTopRowsText = "ImportOnlyTopRows";
        public const string TopRowsElementText = "TopRows";
        public const string TopRowsCountText = "10";

        public const string EntityText = "Entity";
        public const string TopRowsText = "Top rows";
        public const string YouMustAddAtLeastOneColumn = "You must add at least one column.";

        public const string ImportTheText = "Import the entity ";
        public const string ImportText = "Import ";
        public const string EntitySuffixText = " entity";
        public const string QuoteText = "\"";
        public const string NotSpecifiedText = "not specified";
        public const string DotText = ".";
        public const string GetAvailableEntitiesText = " from ";
        public const string UsingTheSelectColumnListText = "using the selected column list:";
        public const string SelectingAllAvailableColumnsText = "selecting all available columns.";
        public const string ByApplyingTheFollowingFiltersText = "By applying the following filters:";
        public const string FilterLine = "\n";
        public const string OnlyTheTopText = "Only the top ";
        public const string Rows = "row";
        public const string RowWithinTheTable = "{0} given by the first value in";

        public const string GetAvailableEntitiesFromTheMicrosoftDataverseDataConnectorText = "Get available entities from the Microsoft Dataverse data connector";
        public const string GetAvailableEntitiesFromTheODataDataConnectorText = "Get available entities from the OData data connector";
        public const string GetAvailableEntitiesFromTheHyphenText = "Get available entities from the ";
        public const string ODataDescriptionTextPostamble = ".";
        public const string ThisBlockContainsAnODataCommandTypeEntitiesText = "This block contains an OData command of type Entities:";
        public const string ConnectDataConnectorText = "Connect the data connector";
        public const string ComputesTheAvailableEntities = "Computes the available entities";
        public const string DisconnectDataConnectorText = "Disconnect the data connector";
        public const string ConvertEnumeratedValuesToLabelsText = "Convert enumerated values to labels";
        public const string ErrorHandlingText = "Error handling";

        public const string GetAttributesOfEntityText = "Get the attributes of entity ";
    }
}
