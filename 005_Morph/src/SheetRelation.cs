/*
 * Stores a relation's sheet name, id and relationship type, each passed through the non-empty
 * argument check. It classifies the relation by comparing the type, case-sensitively, with the
 * strings in a MatchCriteria.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

internal sealed class SheetRelation
{
    private readonly string sheetName;
    private readonly string relationId;
    private readonly string relationshipType;

    public SheetRelation(string sheetName, string relationId, string relationshipType)
    {
        StringUtil.EnsureNonEmptyStringArgument(sheetName, StringResolver.Lookup(-1523344070));
        StringUtil.EnsureNonEmptyStringArgument(relationId, StringResolver.Lookup(-1523381437));
        StringUtil.EnsureNonEmptyStringArgument(relationshipType, StringResolver.Lookup(-1523382334));
        this.sheetName = sheetName;
        this.relationId = relationId;
        this.relationshipType = relationshipType;
    }

    public string GetSheetName()
    {
        return sheetName;
    }

    public string GetRelationId()
    {
        return relationId;
    }

    public string GetRelationshipType()
    {
        return relationshipType;
    }

    /// <summary>
    /// A relation can match neither criterion, and then both IsWorksheet and IsComments return
    /// false.
    /// </summary>
    public bool IsWorksheet(MatchCriteria criteria)
    {
        return GetRelationshipType() == criteria.WorksheetRelationship;
    }

    public bool IsComments(MatchCriteria criteria)
    {
        return GetRelationshipType() == criteria.CommentsRelationship;
    }

    public static SheetRelation FromXml(XElement element)
    {
        // XElement.Attribute returns null for a missing attribute, so reading Value then throws
        // NullReferenceException before the constructor's checks run.
        return new SheetRelation(
            element.Attribute(StringResolver.Lookup(-1523382343)).Value,
            element.Attribute(StringResolver.Lookup(-1523382354)).Value,
            element.Attribute(StringResolver.Lookup(-1523379450)).Value);
    }
}
