namespace Morph.DataDrivers.Salesforce
{
    /// <summary>
    /// The names SalesforceObjectExplorer reads (the object list's field and object, the describe answer's
    /// reference fields and child relationships), members named after their key: as the project's other
    /// key-named string members, each is "_" + its key; nothing is decoded.
    /// </summary>
    internal static class SalesforceSupport
    {
        public static string FieldObject_QualifiedApiName => "_FieldObject_QualifiedApiName";

        public static string ReferentialRelationships => "_ReferentialRelationships";

        public static string ChildRelationships => "_ChildRelationships";
    }
}
