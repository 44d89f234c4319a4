/*
 * Builds Exchange Web Services property sets that decide which item properties are loaded for
 * messages. The first three values forward to ExtendedPropertyRegistry, and BuildMessageProperties
 * puts the secondary extended property in the body slot when a text body is not requested.
 */
using Microsoft.Exchange.WebServices.Data;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class MessagePropertySets
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static ExtendedPropertyDefinition PrimaryExtendedProperty => ExtendedPropertyRegistry.FirstExtendedProperty;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static ExtendedPropertyDefinition SecondaryExtendedProperty => ExtendedPropertyRegistry.SecondExtendedProperty;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static PropertySet ExtendedPropertySet => ExtendedPropertyRegistry.IdentityPropertySet;

    /// <summary>
    /// A minimal set holding only the item id and the parent folder id.
    /// </summary>
    internal static PropertySet IdAndParentFolderProperties() => new PropertySet(new PropertyDefinitionBase[2]
    {
        ItemSchema.Id,
        ItemSchema.ParentFolderId
    });

    internal static PropertySet BuildMessageProperties(bool useTextBody, bool includeAttachments)
    {
        // When useTextBody is false, the secondary extended property takes this slot, so
        // ItemSchema.TextBody is not requested.
        PropertyDefinitionBase bodyContentProperty = useTextBody ? ItemSchema.TextBody : MessagePropertySets.SecondaryExtendedProperty;
        PropertySet propertySet = new PropertySet(new PropertyDefinitionBase[11]
        {
            EmailMessageSchema.From,
            EmailMessageSchema.ToRecipients,
            EmailMessageSchema.CcRecipients,
            EmailMessageSchema.BccRecipients,
            ItemSchema.DateTimeReceived,
            ItemSchema.Subject,
            bodyContentProperty,
            ItemSchema.Body,
            ItemSchema.Id,
            ItemSchema.Size,
            ItemSchema.HasAttachments
        });
        // Body is always requested as HTML, whatever useTextBody is; a text form, when wanted,
        // comes through TextBody.
        propertySet.RequestedBodyType = new BodyType?(BodyType.HTML);
        // Attachments are added on request only, on top of the eleven fixed properties.
        if (includeAttachments)
            propertySet.Add(ItemSchema.Attachments);
        return propertySet;
    }
}
