/*
 * Holds a ServiceNow table's id, name, label and superclass id.
 */
namespace Morph.DataDrivers.ServiceNow.Dto; 

public sealed class ServiceNowTableDefinition {
    public string SysId { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    public string SuperClassSysId { get; set; }
}
