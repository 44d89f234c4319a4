// Stand-in for the Exchange Web Services managed client: items, messages, folders, attachments
// and addresses as the server returns them in EWS XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class EmailAddress
    {
        public EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public EmailAddress(string name, string smtpAddress)
        {
            Name = name;
            Address = smtpAddress;
        }

        public string Name { get; set; }

        public string Address { get; set; }

        internal static EmailAddress FromMailbox(XElement mailbox) =>
            new EmailAddress((string)mailbox.Element(Ews.T + "Name"), (string)mailbox.Element(Ews.T + "EmailAddress"));

        internal XElement ToXml()
        {
            var e = new XElement(Ews.T + "Mailbox");
            if (Name != null)
            {
                e.Add(new XElement(Ews.T + "Name", Name));
            }
            e.Add(new XElement(Ews.T + "EmailAddress", Address));
            return e;
        }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
    }

    public sealed class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        readonly List<EmailAddress> items = new List<EmailAddress>();

        public int Count => items.Count;

        public EmailAddress this[int index] => items[index];

        public void Add(EmailAddress emailAddress) => items.Add(emailAddress);

        public EmailAddress Add(string smtpAddress)
        {
            var address = new EmailAddress(smtpAddress);
            items.Add(address);
            return address;
        }

        public IEnumerator<EmailAddress> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static EmailAddressCollection FromXml(XElement e)
        {
            var collection = new EmailAddressCollection();
            if (e != null)
            {
                foreach (var mailbox in e.Elements(Ews.T + "Mailbox"))
                {
                    collection.Add(EmailAddress.FromMailbox(mailbox));
                }
            }
            return collection;
        }
    }

    public sealed class MessageBody
    {
        public MessageBody()
        {
        }

        public MessageBody(string text)
        {
            Text = text;
            BodyType = BodyType.HTML;
        }

        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; set; }

        public string Text { get; set; }

        public static implicit operator string(MessageBody body) => body?.Text;

        public override string ToString() => Text;

        internal static MessageBody FromXml(XElement e) =>
            e == null ? null : new MessageBody(string.Equals((string)e.Attribute("BodyType"), "Text", StringComparison.OrdinalIgnoreCase) ? BodyType.Text : BodyType.HTML, e.Value);
    }

    public sealed class MimeContent
    {
        public MimeContent()
        {
        }

        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; set; }

        public byte[] Content { get; set; }
    }

    public abstract class Attachment
    {
        internal Attachment(Item owner)
        {
            Owner = owner;
        }

        internal Item Owner { get; }

        public string Id { get; internal set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public int Size { get; internal set; }

        internal static Attachment FromXml(Item owner, XElement e)
        {
            Attachment attachment = e.Name == Ews.T + "ItemAttachment" ? new ItemAttachment(owner) : (Attachment)new FileAttachment(owner);
            attachment.Id = (string)e.Element(Ews.T + "AttachmentId")?.Attribute("Id");
            attachment.Name = (string)e.Element(Ews.T + "Name");
            attachment.ContentType = (string)e.Element(Ews.T + "ContentType");
            attachment.Size = (int?)e.Element(Ews.T + "Size") ?? 0;
            return attachment;
        }

        internal XElement LoadXml(bool includeMimeContent)
        {
            var service = Owner.Service ?? throw new InvalidOperationException("The attachment does not belong to an item bound to a service.");
            var request = new XElement(Ews.M + "GetAttachment");
            if (includeMimeContent)
            {
                request.Add(new XElement(Ews.M + "AttachmentShape", new XElement(Ews.T + "IncludeMimeContent", "true")));
            }
            request.Add(new XElement(Ews.M + "AttachmentIds", new XElement(Ews.T + "AttachmentId", new XAttribute("Id", Id))));
            var message = service.Call(request).Single();
            return message.Element(Ews.M + "Attachments").Elements().First();
        }
    }

    public sealed class FileAttachment : Attachment
    {
        internal FileAttachment(Item owner)
            : base(owner)
        {
        }

        internal Stream ContentStream { get; set; }

        public byte[] Content { get; internal set; }

        /// <summary>Loads the content from the server.</summary>
        public void Load()
        {
            var e = LoadXml(false);
            Content = Convert.FromBase64String((string)e.Element(Ews.T + "Content") ?? string.Empty);
        }

        /// <summary>Loads the content from the server and writes it to the file at the given path.</summary>
        public void Load(string fileName)
        {
            Load();
            File.WriteAllBytes(fileName, Content);
        }

        /// <summary>Loads the content from the server and writes it to the given stream.</summary>
        public void Load(Stream stream)
        {
            Load();
            stream.Write(Content, 0, Content.Length);
        }
    }

    public sealed class ItemAttachment : Attachment
    {
        internal ItemAttachment(Item owner)
            : base(owner)
        {
        }

        public Item Item { get; internal set; }

        /// <summary>Loads the attached item; asking for MimeContent loads its MIME content too.</summary>
        public void Load(params PropertyDefinitionBase[] additionalProperties)
        {
            bool mime = additionalProperties != null && additionalProperties.Contains(ItemSchema.MimeContent);
            var e = LoadXml(mime);
            var itemElement = e.Elements().FirstOrDefault(x => x.Name != Ews.T + "AttachmentId" && x.Name != Ews.T + "Name" && x.Name != Ews.T + "ContentType"
                                                              && x.Name != Ews.T + "Size" && x.Name != Ews.T + "LastModifiedTime" && x.Name != Ews.T + "IsInline");
            Item = itemElement == null ? null : Item.FromXml(Owner.Service, itemElement);
        }
    }

    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        readonly List<Attachment> items = new List<Attachment>();
        readonly Item owner;

        internal AttachmentCollection(Item owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        public Attachment this[int index] => items[index];

        internal void Add(Attachment attachment) => items.Add(attachment);

        public FileAttachment AddFileAttachment(string fileName)
        {
            var attachment = new FileAttachment(owner) { Name = Path.GetFileName(fileName), Content = File.ReadAllBytes(fileName) };
            items.Add(attachment);
            return attachment;
        }

        public FileAttachment AddFileAttachment(string name, Stream contentStream)
        {
            var attachment = new FileAttachment(owner) { Name = name, ContentStream = contentStream };
            items.Add(attachment);
            return attachment;
        }

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            var attachment = new FileAttachment(owner) { Name = name, Content = content };
            items.Add(attachment);
            return attachment;
        }

        public IEnumerator<Attachment> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal XElement ToXml()
        {
            return new XElement(Ews.T + "Attachments", items.OfType<FileAttachment>().Select(a =>
            {
                byte[] content = a.Content;
                if (content == null && a.ContentStream != null)
                {
                    using (var memory = new MemoryStream())
                    {
                        a.ContentStream.CopyTo(memory);
                        content = memory.ToArray();
                    }
                }
                return new XElement(Ews.T + "FileAttachment",
                    new XElement(Ews.T + "Name", a.Name),
                    new XElement(Ews.T + "Content", Convert.ToBase64String(content ?? Array.Empty<byte>())));
            }));
        }
    }

    /// <summary>An item of a mailbox, with the properties loaded for it.</summary>
    public class Item
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly HashSet<PropertyDefinition> Changed = new HashSet<PropertyDefinition>();

        internal Item(ExchangeService service)
        {
            Service = service;
        }

        public ExchangeService Service { get; }

        internal T Get<T>(PropertyDefinition property, T missing = default)
        {
            return Values.TryGetValue(property.Key, out var value) && value is T t ? t : missing;
        }

        internal void Set(PropertyDefinition property, object value)
        {
            Values[property.Key] = value;
            Changed.Add(property);
        }

        public ItemId Id => Get<ItemId>(ItemSchema.Id);

        public FolderId ParentFolderId => Get<FolderId>(ItemSchema.ParentFolderId);

        public string Subject
        {
            get => Get<string>(ItemSchema.Subject);
            set => Set(ItemSchema.Subject, value);
        }

        public MessageBody Body
        {
            get => Get<MessageBody>(ItemSchema.Body);
            set => Set(ItemSchema.Body, value);
        }

        public MessageBody TextBody => Get<MessageBody>(ItemSchema.TextBody);

        public DateTime DateTimeReceived => Get<DateTime>(ItemSchema.DateTimeReceived);

        public int Size => Get<int>(ItemSchema.Size);

        public bool HasAttachments => Get<bool>(ItemSchema.HasAttachments);

        public MimeContent MimeContent => Get<MimeContent>(ItemSchema.MimeContent);

        public AttachmentCollection Attachments
        {
            get
            {
                if (!Values.TryGetValue(ItemSchema.Attachments.Key, out var value))
                {
                    value = new AttachmentCollection(this);
                    Values[ItemSchema.Attachments.Key] = value;
                }
                return (AttachmentCollection)value;
            }
        }

        /// <summary>Reads a loaded property; false when it was not loaded or has another type.</summary>
        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            if (Values.TryGetValue(propertyDefinition.Key, out var value) && value is T t)
            {
                propertyValue = t;
                return true;
            }
            propertyValue = default;
            return false;
        }

        /// <summary>Reloads the item's first-class properties.</summary>
        public void Load() => Load(PropertySet.FirstClassProperties);

        public void Load(PropertySet propertySet)
        {
            var loaded = Service.GetItems(new[] { Id }, propertySet).Single();
            if (loaded.Item2 != null)
            {
                throw loaded.Item2;
            }
            foreach (var pair in loaded.Item1.Values)
            {
                Values[pair.Key] = pair.Value;
            }
            Changed.Clear();
        }

        /// <summary>Saves the changed properties on the server.</summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Service.UpdateItems(new[] { this }, null, conflictResolutionMode, MessageDisposition.SaveOnly, null);
        }

        public void Delete(DeleteMode deleteMode)
        {
            Service.DeleteItems(new[] { Id }, deleteMode, null, null);
        }

        /// <summary>Moves the item; returns the item in its new folder (with its new id).</summary>
        public Item Move(FolderId destinationFolderId)
        {
            return Service.MoveItem(Id, destinationFolderId);
        }

        public Item Move(WellKnownFolderName destinationFolderName) => Move(new FolderId(destinationFolderName));

        internal static Item FromXml(ExchangeService service, XElement e)
        {
            Item item = e.Name == Ews.T + "Message" ? new EmailMessage(service) : new Item(service);
            foreach (var child in e.Elements())
            {
                string name = child.Name.LocalName;
                switch (name)
                {
                    case "ItemId":
                        item.Values[ItemSchema.Id.Key] = ItemId.FromXml(child);
                        break;
                    case "ParentFolderId":
                        item.Values[ItemSchema.ParentFolderId.Key] = FolderId.FromXml(child);
                        break;
                    case "Subject":
                        item.Values[ItemSchema.Subject.Key] = child.Value;
                        break;
                    case "Body":
                        item.Values[ItemSchema.Body.Key] = MessageBody.FromXml(child);
                        break;
                    case "TextBody":
                        item.Values[ItemSchema.TextBody.Key] = MessageBody.FromXml(child);
                        break;
                    case "DateTimeReceived":
                        item.Values[ItemSchema.DateTimeReceived.Key] = DateTime.Parse(child.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
                        break;
                    case "Size":
                        item.Values[ItemSchema.Size.Key] = int.Parse(child.Value, CultureInfo.InvariantCulture);
                        break;
                    case "HasAttachments":
                        item.Values[ItemSchema.HasAttachments.Key] = XmlConvertBool(child.Value);
                        break;
                    case "MimeContent":
                        item.Values[ItemSchema.MimeContent.Key] = new MimeContent((string)child.Attribute("CharacterSet"), Convert.FromBase64String(child.Value));
                        break;
                    case "Attachments":
                        var attachments = new AttachmentCollection(item);
                        foreach (var a in child.Elements())
                        {
                            attachments.Add(Attachment.FromXml(item, a));
                        }
                        item.Values[ItemSchema.Attachments.Key] = attachments;
                        break;
                    case "From":
                        var mailbox = child.Element(Ews.T + "Mailbox");
                        item.Values[EmailMessageSchema.From.Key] = mailbox == null ? null : EmailAddress.FromMailbox(mailbox);
                        break;
                    case "ToRecipients":
                        item.Values[EmailMessageSchema.ToRecipients.Key] = EmailAddressCollection.FromXml(child);
                        break;
                    case "CcRecipients":
                        item.Values[EmailMessageSchema.CcRecipients.Key] = EmailAddressCollection.FromXml(child);
                        break;
                    case "BccRecipients":
                        item.Values[EmailMessageSchema.BccRecipients.Key] = EmailAddressCollection.FromXml(child);
                        break;
                    case "IsRead":
                        item.Values[EmailMessageSchema.IsRead.Key] = XmlConvertBool(child.Value);
                        break;
                    case "ExtendedProperty":
                        var uri = child.Element(Ews.T + "ExtendedFieldURI");
                        var value = child.Element(Ews.T + "Value");
                        if (uri != null && value != null)
                        {
                            item.Values[ExtendedPropertyDefinition.KeyOf(uri)] = value.Value;
                        }
                        break;
                }
            }
            return item;
        }

        static bool XmlConvertBool(string text) => text == "true" || text == "1";
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service)
            : base(service)
        {
        }

        public EmailAddress From
        {
            get => Get<EmailAddress>(EmailMessageSchema.From);
            set => Set(EmailMessageSchema.From, value);
        }

        public EmailAddressCollection ToRecipients => Recipients(EmailMessageSchema.ToRecipients);

        public EmailAddressCollection CcRecipients => Recipients(EmailMessageSchema.CcRecipients);

        public EmailAddressCollection BccRecipients => Recipients(EmailMessageSchema.BccRecipients);

        public bool IsRead
        {
            get => Get<bool>(EmailMessageSchema.IsRead);
            set => Set(EmailMessageSchema.IsRead, value);
        }

        EmailAddressCollection Recipients(PropertyDefinition property)
        {
            if (!Values.TryGetValue(property.Key, out var value) || value == null)
            {
                value = new EmailAddressCollection();
                Values[property.Key] = value;
            }
            return (EmailAddressCollection)value;
        }

        public static EmailMessage Bind(ExchangeService service, ItemId id) => Bind(service, id, PropertySet.FirstClassProperties);

        /// <summary>Loads the message with the given id from the server.</summary>
        public static EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            var loaded = service.GetItems(new[] { id }, propertySet).Single();
            if (loaded.Item2 != null)
            {
                throw loaded.Item2;
            }
            return loaded.Item1 as EmailMessage ?? throw new ServiceLocalException("The item is not an e-mail message.");
        }

        /// <summary>Sends the message without keeping a copy.</summary>
        public void Send()
        {
            var message = new XElement(Ews.T + "Message");
            if (Subject != null)
            {
                message.Add(new XElement(Ews.T + "Subject", Subject));
            }
            if (Body != null)
            {
                message.Add(new XElement(Ews.T + "Body", new XAttribute("BodyType", Body.BodyType == BodyType.Text ? "Text" : "HTML"), Body.Text ?? string.Empty));
            }
            if (Attachments.Count > 0)
            {
                message.Add(Attachments.ToXml());
            }
            if (ToRecipients.Count > 0)
            {
                message.Add(new XElement(Ews.T + "ToRecipients", ToRecipients.Select(a => a.ToXml())));
            }
            if (CcRecipients.Count > 0)
            {
                message.Add(new XElement(Ews.T + "CcRecipients", CcRecipients.Select(a => a.ToXml())));
            }
            if (BccRecipients.Count > 0)
            {
                message.Add(new XElement(Ews.T + "BccRecipients", BccRecipients.Select(a => a.ToXml())));
            }
            Service.Call(new XElement(Ews.M + "CreateItem", new XAttribute("MessageDisposition", "SendOnly"), new XElement(Ews.M + "Items", message)));
        }
    }

    public sealed class Folder
    {
        internal Folder(ExchangeService service)
        {
            Service = service;
        }

        public ExchangeService Service { get; }

        public FolderId Id { get; internal set; }

        public FolderId ParentFolderId { get; internal set; }

        public string DisplayName { get; internal set; }

        public string FolderClass { get; internal set; }

        public int TotalCount { get; internal set; }

        public int ChildFolderCount { get; internal set; }

        /// <summary>Loads the folder with the given id from the server.</summary>
        public static Folder Bind(ExchangeService service, FolderId id)
        {
            var request = new XElement(Ews.M + "GetFolder",
                PropertySet.FirstClassProperties.ToShape(Ews.M + "FolderShape", true),
                new XElement(Ews.M + "FolderIds", id.ToXml()));
            var message = service.Call(request).Single();
            return FromXml(service, message.Element(Ews.M + "Folders").Elements().First());
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name) => Bind(service, new FolderId(name));

        internal static Folder FromXml(ExchangeService service, XElement e) =>
            new Folder(service)
            {
                Id = FolderId.FromXml(e.Element(Ews.T + "FolderId")),
                ParentFolderId = FolderId.FromXml(e.Element(Ews.T + "ParentFolderId")),
                DisplayName = (string)e.Element(Ews.T + "DisplayName"),
                FolderClass = (string)e.Element(Ews.T + "FolderClass"),
                TotalCount = (int?)e.Element(Ews.T + "TotalCount") ?? 0,
                ChildFolderCount = (int?)e.Element(Ews.T + "ChildFolderCount") ?? 0,
            };

        public override string ToString() => DisplayName;
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(List<TItem> items, int totalCount, bool moreAvailable, int? nextPageOffset)
        {
            Items = items;
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
            NextPageOffset = nextPageOffset;
        }

        public List<TItem> Items { get; }

        public int TotalCount { get; }

        public bool MoreAvailable { get; }

        public int? NextPageOffset { get; }

        public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(List<Folder> folders, int totalCount, bool moreAvailable, int? nextPageOffset)
        {
            Folders = folders;
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
            NextPageOffset = nextPageOffset;
        }

        public List<Folder> Folders { get; }

        public int TotalCount { get; }

        public bool MoreAvailable { get; }

        public int? NextPageOffset { get; }

        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ServiceResponse
    {
        internal ServiceResponse(ServiceResult result, ServiceError errorCode, string errorMessage)
        {
            Result = result;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ServiceResult Result { get; }

        public ServiceError ErrorCode { get; }

        public string ErrorMessage { get; }
    }

    public sealed class GetItemResponse : ServiceResponse
    {
        internal GetItemResponse(ServiceResult result, ServiceError errorCode, string errorMessage, Item item)
            : base(result, errorCode, errorMessage)
        {
            Item = item;
        }

        public Item Item { get; }
    }

    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponse
    {
        readonly List<TResponse> responses;

        internal ServiceResponseCollection(List<TResponse> responses)
        {
            this.responses = responses;
        }

        public int Count => responses.Count;

        public TResponse this[int index] => responses[index];

        public ServiceResult OverallResult =>
            responses.Any(r => r.Result == ServiceResult.Error) ? ServiceResult.Error :
            responses.Any(r => r.Result == ServiceResult.Warning) ? ServiceResult.Warning : ServiceResult.Success;

        public IEnumerator<TResponse> GetEnumerator() => responses.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message)
            : base(message)
        {
        }

        public ServiceLocalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The request could not be made or its answer could not be read.</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The server answered with an error for the request.</summary>
    public class ServiceResponseException : Exception
    {
        internal ServiceResponseException(ServiceError errorCode, string responseCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
            ResponseCode = responseCode;
        }

        public ServiceError ErrorCode { get; }

        /// <summary>The response code as the server named it.</summary>
        public string ResponseCode { get; }
    }
}
