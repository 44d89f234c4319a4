/*
 * Holds a connector's schema filter settings: an on/off flag, the filter mode and the schema
 * names.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface IDataConnectorWithSchemas
    {
        bool FilterSchemas { get; set; }
        FilterSchemasMode FilterSchemasMode { get; set; }
        StringCollection Schemas { get; set; }
       
    }
}
