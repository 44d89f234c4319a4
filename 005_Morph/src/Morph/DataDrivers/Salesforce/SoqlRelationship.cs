/*
 * Describes a relationship by its name, field name and referenced object names, and turns those
 * names into object descriptors on request through a shared explorer, describing one name at a
 * time in order.
 */
namespace Morph.DataDrivers.Salesforce;

public class SoqlRelationship {

    private readonly SalesforceObjectExplorer _resolver;
    private readonly string[] _referencedSoqlObjectNames;
    private readonly string _relationshipName;
    private readonly string _fieldName;

    public SoqlRelationship(SalesforceObjectExplorer resolver, string relationshipName, string fieldName, string[] referencedSoqlObjectNames) {
        _relationshipName = relationshipName;
        _fieldName = fieldName;
        _resolver = resolver;
        _referencedSoqlObjectNames = referencedSoqlObjectNames;
    }

    public string RelationshipName => _relationshipName;

    public string FieldName => _fieldName;

    /// <summary>
    /// Gets the qualified names of SOQL objects subject to relationship
    /// </summary>
    public string[] QualifiedObjectNames => _referencedSoqlObjectNames?.ToArray() ?? [];

    public async Task<List<SalesforceObjectDescriptor>> GetRelatedObjects(bool allowBuiltinCache, CancellationToken token) {
        // A null or empty name list yields an empty list without calling the explorer.
        if(_referencedSoqlObjectNames == null || !ArrayHelpers.HasItems(_referencedSoqlObjectNames))
            return [];
        var referencedObjectsDescribing = new List<SalesforceObjectDescriptor>();
        foreach(var name in _referencedSoqlObjectNames) {
            // Cancellation is checked before each describe call, so a cancel throws between names
            // instead of returning a partial list.
            token.ThrowIfCancellationRequested();
            referencedObjectsDescribing.Add(await _resolver.DescribeObject(name, allowBuiltinCache, token));
        }
        return referencedObjectsDescribing;
    }

}
