namespace Morph.CSContracts.Commands
{
    public partial class AirtableCommandUpdate
    {
        private const string XML_ATTR_AIRTABLECOMMANDEXPORT_REMOVE_NOT_UPDATED_ROW_VALUES = "RemoveNotUpdatedRowValues";
        private const string XML_ATTR_AIRTABLECOMMANDEXPORT_DISABLE_AUTOMATIC_TYPECAST = "DisableAutomaticTypecast";
        private const string XML_ATTR_AIRTABLECOMMANDEXPORT_COLUMNMAPPINGMODE = "ColumnMappingMode";
        private const string XML_ELEK_AIRTABLECOMMANDEXPORT_COLUMNMAPPINGS = "ColumnMappings";
    }
}
