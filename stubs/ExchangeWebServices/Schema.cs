// Stand-in for the Exchange Web Services managed client: property definitions, property sets,
// search filters, views and identifiers, each able to write itself as EWS request XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        internal abstract XElement ToXml();

        /// <summary>The key under which a loaded value of this property is kept on an item.</summary>
        internal abstract string Key { get; }
    }

    /// <summary>A property named by its EWS field URI ("item:Subject").</summary>
    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string fieldUri, string xmlElementName)
        {
            FieldUri = fieldUri;
            XmlElementName = xmlElementName;
        }

        internal string FieldUri { get; }

        /// <summary>The element name of the property inside t:Item, t:Message or t:Folder.</summary>
        internal string XmlElementName { get; }

        internal override string Key => FieldUri;

        internal override XElement ToXml() => new XElement(Ews.T + "FieldURI", new XAttribute("FieldURI", FieldUri));

        public override string ToString() => XmlElementName;
    }

    /// <summary>A MAPI property, named by property set and id or by tag, with its type.</summary>
    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(Guid propertySetId, int id, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Id = id;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public Guid? PropertySetId { get; }

        public int? Id { get; }

        public int? Tag { get; }

        public MapiPropertyType MapiType { get; }

        internal override string Key => PropertySetId.HasValue
            ? "ext:" + PropertySetId.Value.ToString("D").ToLowerInvariant() + ":" + Id.Value.ToString(CultureInfo.InvariantCulture)
            : "ext:tag:" + Tag.Value.ToString(CultureInfo.InvariantCulture);

        internal override XElement ToXml()
        {
            var e = new XElement(Ews.T + "ExtendedFieldURI");
            if (PropertySetId.HasValue)
            {
                e.Add(new XAttribute("PropertySetId", PropertySetId.Value.ToString("D")));
                e.Add(new XAttribute("PropertyId", Id.Value.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                e.Add(new XAttribute("PropertyTag", "0x" + Tag.Value.ToString("X", CultureInfo.InvariantCulture)));
            }
            e.Add(new XAttribute("PropertyType", MapiType.ToString()));
            return e;
        }

        internal static string KeyOf(XElement extendedFieldUri)
        {
            string setId = (string)extendedFieldUri.Attribute("PropertySetId");
            if (setId != null)
            {
                return "ext:" + Guid.Parse(setId).ToString("D").ToLowerInvariant() + ":" + (string)extendedFieldUri.Attribute("PropertyId");
            }
            string tag = (string)extendedFieldUri.Attribute("PropertyTag");
            int value = tag.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(tag.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(tag, CultureInfo.InvariantCulture);
            return "ext:tag:" + value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("item:ItemId", "ItemId");
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("item:ParentFolderId", "ParentFolderId");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("item:Subject", "Subject");
        public static readonly PropertyDefinition Body = new PropertyDefinition("item:Body", "Body");
        public static readonly PropertyDefinition TextBody = new PropertyDefinition("item:TextBody", "TextBody");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("item:DateTimeReceived", "DateTimeReceived");
        public static readonly PropertyDefinition Size = new PropertyDefinition("item:Size", "Size");
        public static readonly PropertyDefinition HasAttachments = new PropertyDefinition("item:HasAttachments", "HasAttachments");
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("item:Attachments", "Attachments");
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("item:MimeContent", "MimeContent");
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition From = new PropertyDefinition("message:From", "From");
        public static readonly PropertyDefinition ToRecipients = new PropertyDefinition("message:ToRecipients", "ToRecipients");
        public static readonly PropertyDefinition CcRecipients = new PropertyDefinition("message:CcRecipients", "CcRecipients");
        public static readonly PropertyDefinition BccRecipients = new PropertyDefinition("message:BccRecipients", "BccRecipients");
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("message:IsRead", "IsRead");
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("folder:DisplayName", "DisplayName");
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("folder:FolderClass", "FolderClass");
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("folder:ParentFolderId", "ParentFolderId");
    }

    /// <summary>The properties to load: a base set (ids only, or the first-class properties) and more.</summary>
    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        readonly List<PropertyDefinitionBase> properties = new List<PropertyDefinitionBase>();

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            properties.AddRange(additionalProperties ?? Array.Empty<PropertyDefinitionBase>());
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
            : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties)
            : this(basePropertySet, additionalProperties.ToArray())
        {
        }

        public static PropertySet IdOnly => new PropertySet(BasePropertySet.IdOnly);

        public static PropertySet FirstClassProperties => new PropertySet(BasePropertySet.FirstClassProperties);

        public BasePropertySet BasePropertySet { get; set; }

        public BodyType? RequestedBodyType { get; set; }

        public int Count => properties.Count;

        public void Add(PropertyDefinitionBase property) => properties.Add(property);

        public bool Contains(PropertyDefinitionBase property) => properties.Contains(property);

        public IEnumerator<PropertyDefinitionBase> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The shape element (m:ItemShape, m:FolderShape) of a request.</summary>
        internal XElement ToShape(XName shapeName, bool forFolders)
        {
            var shape = new XElement(shapeName,
                new XElement(Ews.T + "BaseShape", BasePropertySet == BasePropertySet.IdOnly ? "IdOnly" : (forFolders ? "AllProperties" : "Default")));
            if (!forFolders && RequestedBodyType.HasValue)
            {
                shape.Add(new XElement(Ews.T + "BodyType", RequestedBodyType.Value.ToString()));
            }
            if (properties.Count > 0)
            {
                shape.Add(new XElement(Ews.T + "AdditionalProperties", properties.Select(p => p.ToXml())));
            }
            return shape;
        }
    }

    public abstract class SearchFilter
    {
        internal abstract XElement ToXml();

        static XElement Constant(object value)
        {
            string text;
            switch (value)
            {
                case bool b:
                    text = b ? "true" : "false";
                    break;
                case DateTime d:
                    text = (d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Local) : d).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                    break;
                case IFormattable f:
                    text = f.ToString(null, CultureInfo.InvariantCulture);
                    break;
                default:
                    text = value?.ToString() ?? string.Empty;
                    break;
            }
            return new XElement(Ews.T + "Constant", new XAttribute("Value", text));
        }

        public abstract class RelationalFilter : SearchFilter
        {
            readonly string elementName;

            internal RelationalFilter(string elementName, PropertyDefinitionBase propertyDefinition, object value)
            {
                this.elementName = elementName;
                PropertyDefinition = propertyDefinition;
                Value = value;
            }

            public PropertyDefinitionBase PropertyDefinition { get; }

            public object Value { get; }

            internal override XElement ToXml() =>
                new XElement(Ews.T + elementName, PropertyDefinition.ToXml(), new XElement(Ews.T + "FieldURIOrConstant", Constant(Value)));
        }

        public sealed class IsEqualTo : RelationalFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
                : base("IsEqualTo", propertyDefinition, value)
            {
            }
        }

        public sealed class IsGreaterThan : RelationalFilter
        {
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value)
                : base("IsGreaterThan", propertyDefinition, value)
            {
            }
        }

        public sealed class ContainsSubstring : SearchFilter
        {
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value)
            {
                PropertyDefinition = propertyDefinition;
                Value = value;
            }

            public PropertyDefinitionBase PropertyDefinition { get; }

            public string Value { get; }

            internal override XElement ToXml() =>
                new XElement(Ews.T + "Contains",
                    new XAttribute("ContainmentMode", "Substring"),
                    new XAttribute("ContainmentComparison", "IgnoreCase"),
                    PropertyDefinition.ToXml(),
                    Constant(Value));
        }

        public sealed class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            readonly List<SearchFilter> filters = new List<SearchFilter>();

            public SearchFilterCollection()
                : this(LogicalOperator.And)
            {
            }

            public SearchFilterCollection(LogicalOperator logicalOperator)
            {
                LogicalOperator = logicalOperator;
            }

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
                : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters)
            {
            }

            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters)
            {
                LogicalOperator = logicalOperator;
                filters.AddRange(searchFilters);
            }

            /// <summary>A new group over the members of another group (not over the group itself).</summary>
            public SearchFilterCollection(LogicalOperator logicalOperator, SearchFilterCollection searchFilters)
                : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters)
            {
            }

            public LogicalOperator LogicalOperator { get; set; }

            public int Count => filters.Count;

            public SearchFilter this[int index] => filters[index];

            public void Add(SearchFilter searchFilter) => filters.Add(searchFilter);

            public IEnumerator<SearchFilter> GetEnumerator() => filters.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            internal override XElement ToXml()
            {
                // A group of one is written as its only member; EWS wants at least two under And/Or.
                if (filters.Count == 1)
                {
                    return filters[0].ToXml();
                }
                return new XElement(Ews.T + (LogicalOperator == LogicalOperator.And ? "And" : "Or"), filters.Select(f => f.ToXml()));
            }
        }
    }

    /// <summary>The sort order of a view: properties with their directions, first one first.</summary>
    public sealed class OrderByCollection : IEnumerable<KeyValuePair<PropertyDefinitionBase, SortDirection>>
    {
        readonly List<KeyValuePair<PropertyDefinitionBase, SortDirection>> items = new List<KeyValuePair<PropertyDefinitionBase, SortDirection>>();

        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection) =>
            items.Add(new KeyValuePair<PropertyDefinitionBase, SortDirection>(propertyDefinition, sortDirection));

        public int Count => items.Count;

        public IEnumerator<KeyValuePair<PropertyDefinitionBase, SortDirection>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal XElement ToXml() =>
            new XElement(Ews.M + "SortOrder",
                items.Select(i => new XElement(Ews.T + "FieldOrder", new XAttribute("Order", i.Value.ToString()), i.Key.ToXml())));
    }

    public sealed class ItemView
    {
        public ItemView(int pageSize)
            : this(pageSize, 0)
        {
        }

        public ItemView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; set; }

        public int Offset { get; set; }

        public PropertySet PropertySet { get; set; } = PropertySet.FirstClassProperties;

        public OrderByCollection OrderBy { get; } = new OrderByCollection();

        public ItemTraversal Traversal { get; set; } = ItemTraversal.Shallow;
    }

    public sealed class FolderView
    {
        public FolderView(int pageSize)
            : this(pageSize, 0)
        {
        }

        public FolderView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; set; }

        public int Offset { get; set; }

        public PropertySet PropertySet { get; set; } = PropertySet.FirstClassProperties;

        public FolderTraversal Traversal { get; set; } = FolderTraversal.Shallow;
    }

    public sealed class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; set; }

        internal XElement ToXml() => new XElement(Ews.T + "Mailbox", new XElement(Ews.T + "EmailAddress", Address));
    }

    public abstract class ServiceId
    {
        public string UniqueId { get; internal set; }

        public string ChangeKey { get; internal set; }

        public override string ToString() => UniqueId;
    }

    public sealed class ItemId : ServiceId, IEquatable<ItemId>
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        internal ItemId(string uniqueId, string changeKey)
        {
            UniqueId = uniqueId;
            ChangeKey = changeKey;
        }

        internal static ItemId FromXml(XElement e) => e == null ? null : new ItemId((string)e.Attribute("Id"), (string)e.Attribute("ChangeKey"));

        internal XElement ToXml() => ToXml(Ews.T + "ItemId");

        internal XElement ToXml(XName name)
        {
            var e = new XElement(name, new XAttribute("Id", UniqueId));
            if (ChangeKey != null)
            {
                e.Add(new XAttribute("ChangeKey", ChangeKey));
            }
            return e;
        }

        public bool Equals(ItemId other) => other != null && string.Equals(UniqueId, other.UniqueId, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ItemId);

        public override int GetHashCode() => UniqueId?.GetHashCode() ?? 0;
    }

    public sealed class FolderId : ServiceId, IEquatable<FolderId>
    {
        public FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        internal FolderId(string uniqueId, string changeKey)
        {
            UniqueId = uniqueId;
            ChangeKey = changeKey;
        }

        public WellKnownFolderName? FolderName { get; }

        public Mailbox Mailbox { get; }

        public static implicit operator FolderId(WellKnownFolderName folderName) => new FolderId(folderName);

        internal static FolderId FromXml(XElement e) => e == null ? null : new FolderId((string)e.Attribute("Id"), (string)e.Attribute("ChangeKey"));

        internal XElement ToXml()
        {
            if (FolderName.HasValue)
            {
                string id = FolderName.Value.ToString();
                var e = new XElement(Ews.T + "DistinguishedFolderId",
                    new XAttribute("Id", id == "MsgFolderRoot" ? "msgfolderroot" : id.ToLowerInvariant()));
                if (Mailbox != null)
                {
                    e.Add(Mailbox.ToXml());
                }
                return e;
            }
            var f = new XElement(Ews.T + "FolderId", new XAttribute("Id", UniqueId));
            if (ChangeKey != null)
            {
                f.Add(new XAttribute("ChangeKey", ChangeKey));
            }
            return f;
        }

        public bool Equals(FolderId other) =>
            other != null && FolderName == other.FolderName && string.Equals(UniqueId, other.UniqueId, StringComparison.Ordinal)
            && string.Equals(Mailbox?.Address, other.Mailbox?.Address, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as FolderId);

        public override int GetHashCode() => FolderName.HasValue ? FolderName.Value.GetHashCode() : UniqueId?.GetHashCode() ?? 0;

        public override string ToString() => FolderName.HasValue ? FolderName.Value.ToString() : UniqueId;
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; set; }

        public string Id { get; set; }

        internal XElement ToXml() =>
            new XElement(Ews.T + "ExchangeImpersonation",
                new XElement(Ews.T + "ConnectingSID", new XElement(Ews.T + IdType.ToString(), Id)));
    }
}
