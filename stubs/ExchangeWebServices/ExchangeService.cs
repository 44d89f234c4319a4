// Stand-in for the Exchange Web Services managed client: the service binding, its credentials and
// tracing, and the EWS SOAP calls (FindItem, FindFolder, GetItem, GetFolder, UpdateItem,
// DeleteItem, MoveItem, CreateItem, GetAttachment) made over HTTP with HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal static class Ews
    {
        internal static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
        internal static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";
        internal static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public abstract class ExchangeCredentials
    {
        internal abstract void Apply(HttpClientHandler handler, HttpRequestMessage request);

        public static implicit operator ExchangeCredentials(NetworkCredential credentials) => new WebCredentials(credentials);
    }

    /// <summary>User name and password (or the process's own account), sent as the server asks (NTLM, Negotiate, Basic).</summary>
    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials()
        {
            Credentials = CredentialCache.DefaultNetworkCredentials;
        }

        public WebCredentials(string username, string password)
        {
            Credentials = new NetworkCredential(username, password);
        }

        public WebCredentials(string username, string password, string domain)
        {
            Credentials = new NetworkCredential(username, password, domain);
        }

        public WebCredentials(ICredentials credentials)
        {
            Credentials = credentials;
        }

        public ICredentials Credentials { get; }

        internal override void Apply(HttpClientHandler handler, HttpRequestMessage request)
        {
            handler.Credentials = Credentials;
            handler.PreAuthenticate = true;
        }
    }

    /// <summary>A bearer token (OAuth 2).</summary>
    public sealed class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token)
        {
            Token = token;
        }

        public string Token { get; }

        internal override void Apply(HttpClientHandler handler, HttpRequestMessage request)
        {
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
        }
    }

    public sealed class ExchangeService
    {
        public ExchangeService()
            : this(ExchangeVersion.Exchange2013_SP1)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion)
            : this(requestedServerVersion, TimeZoneInfo.Local)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            RequestedServerVersion = requestedServerVersion;
            TimeZone = timeZone;
        }

        public ExchangeVersion RequestedServerVersion { get; }

        public TimeZoneInfo TimeZone { get; }

        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        public int Timeout { get; set; } = 100000;

        public string UserAgent { get; set; } = "ExchangeServicesClient";

        public bool TraceEnabled { get; set; }

        public ITraceListener TraceListener { get; set; }

        public TraceFlags TraceFlags { get; set; } = TraceFlags.All;

        public bool TraceEnablePrettyPrinting { get; set; }

        void Trace(TraceFlags flag, string traceType, XDocument document)
        {
            if (TraceEnabled && (TraceFlags & flag) != 0)
            {
                string text = document.ToString(TraceEnablePrettyPrinting ? SaveOptions.None : SaveOptions.DisableFormatting);
                if (TraceListener != null)
                {
                    TraceListener.Trace(traceType, text);
                }
                else
                {
                    Console.Error.WriteLine("<Trace Tag=\"" + traceType + "\">" + text + "</Trace>");
                }
            }
        }

        /// <summary>
        /// Sends one EWS request and returns its response messages (one per id asked for). A
        /// message whose class is Error is thrown as a <see cref="ServiceResponseException"/>
        /// unless <paramref name="keepErrors"/> is set.
        /// </summary>
        internal List<XElement> Call(XElement operation, bool keepErrors = false)
        {
            if (Url == null)
            {
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            }
            var header = new XElement(Ews.S + "Header",
                new XElement(Ews.T + "RequestServerVersion", new XAttribute("Version", RequestedServerVersion.ToString())));
            if (ImpersonatedUserId != null)
            {
                header.Add(ImpersonatedUserId.ToXml());
            }
            var request = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(Ews.S + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Ews.S),
                    new XAttribute(XNamespace.Xmlns + "t", Ews.T),
                    new XAttribute(XNamespace.Xmlns + "m", Ews.M),
                    header,
                    new XElement(Ews.S + "Body", operation)));
            Trace(TraceFlags.EwsRequest, "EwsRequest", request);

            XDocument response;
            try
            {
                using (var handler = new HttpClientHandler())
                using (var message = new HttpRequestMessage(HttpMethod.Post, Url))
                {
                    if (Credentials != null)
                    {
                        Credentials.Apply(handler, message);
                    }
                    else if (UseDefaultCredentials)
                    {
                        handler.UseDefaultCredentials = true;
                    }
                    message.Content = new StringContent(request.Declaration + request.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
                    message.Headers.UserAgent.ParseAdd(UserAgent);
                    foreach (var pair in HttpHeaders)
                    {
                        message.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                    }
                    using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(Timeout) })
                    using (var answer = client.Send(message))
                    {
                        string body = answer.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (!answer.IsSuccessStatusCode && answer.StatusCode != HttpStatusCode.InternalServerError)
                        {
                            throw new ServiceRequestException("The request failed. The remote server returned an error: (" + (int)answer.StatusCode + ") " + answer.ReasonPhrase + ".", null);
                        }
                        response = XDocument.Parse(body);
                    }
                }
            }
            catch (ServiceRequestException)
            {
                throw;
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Xml.XmlException || e is System.Threading.Tasks.TaskCanceledException)
            {
                throw new ServiceRequestException("The request failed. " + e.Message, e);
            }
            Trace(TraceFlags.EwsResponse, "EwsResponse", response);

            var fault = response.Descendants(Ews.S + "Fault").FirstOrDefault();
            if (fault != null)
            {
                string code = (string)fault.Descendants(Ews.T + "ResponseCode").FirstOrDefault() ?? (string)fault.Element("faultcode");
                throw new ServiceResponseException(ParseError(code), code, (string)fault.Element("faultstring") ?? code);
            }
            var messages = response.Descendants(Ews.M + "ResponseMessages").FirstOrDefault()?.Elements().ToList()
                           ?? throw new ServiceRequestException("The response received from the service didn't contain valid XML.", null);
            if (!keepErrors)
            {
                foreach (var m in messages)
                {
                    if ((string)m.Attribute("ResponseClass") == "Error")
                    {
                        throw ToException(m);
                    }
                }
            }
            return messages;
        }

        internal static ServiceResponseException ToException(XElement message)
        {
            string code = (string)message.Element(Ews.M + "ResponseCode");
            return new ServiceResponseException(ParseError(code), code, (string)message.Element(Ews.M + "MessageText") ?? code);
        }

        internal static ServiceError ParseError(string code) =>
            code != null && Enum.TryParse(code, out ServiceError error) ? error : (code == "NoError" ? ServiceError.NoError : ServiceError.Other);

        static ServiceResult ParseResult(string responseClass) =>
            responseClass == "Error" ? ServiceResult.Error : responseClass == "Warning" ? ServiceResult.Warning : ServiceResult.Success;

        static XElement PagingView(string name, int pageSize, int offset) =>
            new XElement(Ews.M + name,
                new XAttribute("MaxEntriesReturned", pageSize.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Offset", offset.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("BasePoint", "Beginning"));

        static (XElement root, int total, bool more, int? next) Paging(XElement message)
        {
            var root = message.Element(Ews.M + "RootFolder");
            int total = (int?)root.Attribute("TotalItemsInView") ?? 0;
            bool last = (bool?)root.Attribute("IncludesLastItemInRange") ?? true;
            int? next = (int?)root.Attribute("IndexedPagingOffset");
            return (root, total, !last, last ? null : next);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view) => FindItems(parentFolderId, null, view);

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var request = new XElement(Ews.M + "FindItem",
                new XAttribute("Traversal", view.Traversal.ToString()),
                (view.PropertySet ?? PropertySet.FirstClassProperties).ToShape(Ews.M + "ItemShape", false),
                PagingView("IndexedPageItemView", view.PageSize, view.Offset));
            if (searchFilter != null && !(searchFilter is SearchFilter.SearchFilterCollection c && c.Count == 0))
            {
                request.Add(new XElement(Ews.M + "Restriction", searchFilter.ToXml()));
            }
            if (view.OrderBy.Count > 0)
            {
                request.Add(view.OrderBy.ToXml());
            }
            request.Add(new XElement(Ews.M + "ParentFolderIds", parentFolderId.ToXml()));
            var message = Call(request).Single();
            var (root, total, more, next) = Paging(message);
            var items = root.Element(Ews.T + "Items")?.Elements().Select(e => Item.FromXml(this, e)).ToList() ?? new List<Item>();
            return new FindItemsResults<Item>(items, total, more, next);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) => FindFolders(parentFolderId, null, view);

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            var request = new XElement(Ews.M + "FindFolder",
                new XAttribute("Traversal", view.Traversal.ToString()),
                (view.PropertySet ?? PropertySet.FirstClassProperties).ToShape(Ews.M + "FolderShape", true),
                PagingView("IndexedPageFolderView", view.PageSize, view.Offset));
            if (searchFilter != null && !(searchFilter is SearchFilter.SearchFilterCollection c && c.Count == 0))
            {
                request.Add(new XElement(Ews.M + "Restriction", searchFilter.ToXml()));
            }
            request.Add(new XElement(Ews.M + "ParentFolderIds", parentFolderId.ToXml()));
            var message = Call(request).Single();
            var (root, total, more, next) = Paging(message);
            var folders = root.Element(Ews.T + "Folders")?.Elements().Select(e => Folder.FromXml(this, e)).ToList() ?? new List<Folder>();
            return new FindFoldersResults(folders, total, more, next);
        }

        /// <summary>GetItem for the ids, one (item, error) pair per id in the order given.</summary>
        internal List<Tuple<Item, ServiceResponseException>> GetItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            var request = new XElement(Ews.M + "GetItem",
                propertySet.ToShape(Ews.M + "ItemShape", false),
                new XElement(Ews.M + "ItemIds", itemIds.Select(id => id.ToXml())));
            return Call(request, true).Select(m =>
                (string)m.Attribute("ResponseClass") == "Error"
                    ? Tuple.Create((Item)null, ToException(m))
                    : Tuple.Create(Item.FromXml(this, m.Element(Ews.M + "Items").Elements().First()), (ServiceResponseException)null)).ToList();
        }

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            var request = new XElement(Ews.M + "GetItem",
                propertySet.ToShape(Ews.M + "ItemShape", false),
                new XElement(Ews.M + "ItemIds", itemIds.Select(id => id.ToXml())));
            var responses = Call(request, true).Select(m =>
            {
                var result = ParseResult((string)m.Attribute("ResponseClass"));
                var item = m.Element(Ews.M + "Items")?.Elements().FirstOrDefault();
                return new GetItemResponse(result, ParseError((string)m.Element(Ews.M + "ResponseCode")), (string)m.Element(Ews.M + "MessageText"),
                    item == null ? null : Item.FromXml(this, item));
            }).ToList();
            return new ServiceResponseCollection<GetItemResponse>(responses);
        }

        /// <summary>Saves the changed properties (subject, body, read flag, sender) of each item.</summary>
        public ServiceResponseCollection<ServiceResponse> UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution, MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode)
        {
            var list = items.ToList();
            var changes = new XElement(Ews.M + "ItemChanges");
            foreach (var item in list)
            {
                var updates = new XElement(Ews.T + "Updates");
                foreach (var property in item.Changed)
                {
                    object value = item.Values.TryGetValue(property.Key, out var v) ? v : null;
                    XElement field;
                    switch (value)
                    {
                        case bool b:
                            field = new XElement(Ews.T + property.XmlElementName, b ? "true" : "false");
                            break;
                        case MessageBody body:
                            field = new XElement(Ews.T + property.XmlElementName, new XAttribute("BodyType", body.BodyType == BodyType.Text ? "Text" : "HTML"), body.Text ?? string.Empty);
                            break;
                        case EmailAddress address:
                            field = new XElement(Ews.T + property.XmlElementName, address.ToXml());
                            break;
                        default:
                            field = new XElement(Ews.T + property.XmlElementName, value?.ToString() ?? string.Empty);
                            break;
                    }
                    updates.Add(new XElement(Ews.T + "SetItemField", property.ToXml(),
                        new XElement(Ews.T + (item is EmailMessage ? "Message" : "Item"), field)));
                }
                changes.Add(new XElement(Ews.T + "ItemChange", item.Id.ToXml(), updates));
            }
            var request = new XElement(Ews.M + "UpdateItem", new XAttribute("ConflictResolution", conflictResolution.ToString()));
            if (messageDisposition.HasValue)
            {
                request.Add(new XAttribute("MessageDisposition", messageDisposition.Value.ToString()));
            }
            if (savedItemsDestinationFolderId != null && messageDisposition == MessageDisposition.SendAndSaveCopy)
            {
                request.Add(new XElement(Ews.M + "SavedItemFolderId", savedItemsDestinationFolderId.ToXml()));
            }
            request.Add(changes);
            var messages = Call(request);
            foreach (var item in list)
            {
                item.Changed.Clear();
            }
            return new ServiceResponseCollection<ServiceResponse>(messages.Select(m =>
                new ServiceResponse(ParseResult((string)m.Attribute("ResponseClass")), ParseError((string)m.Element(Ews.M + "ResponseCode")), (string)m.Element(Ews.M + "MessageText"))).ToList());
        }

        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            var request = new XElement(Ews.M + "DeleteItem", new XAttribute("DeleteType", deleteMode.ToString()));
            if (sendCancellationsMode.HasValue)
            {
                request.Add(new XAttribute("SendMeetingCancellations", sendCancellationsMode.Value.ToString()));
            }
            if (affectedTaskOccurrences.HasValue)
            {
                request.Add(new XAttribute("AffectedTaskOccurrences", affectedTaskOccurrences.Value.ToString()));
            }
            request.Add(new XElement(Ews.M + "ItemIds", itemIds.Select(id => id.ToXml())));
            var messages = Call(request);
            return new ServiceResponseCollection<ServiceResponse>(messages.Select(m =>
                new ServiceResponse(ParseResult((string)m.Attribute("ResponseClass")), ParseError((string)m.Element(Ews.M + "ResponseCode")), (string)m.Element(Ews.M + "MessageText"))).ToList());
        }

        internal Item MoveItem(ItemId itemId, FolderId destinationFolderId)
        {
            var request = new XElement(Ews.M + "MoveItem",
                new XElement(Ews.M + "ToFolderId", destinationFolderId.ToXml()),
                new XElement(Ews.M + "ItemIds", itemId.ToXml()));
            var message = Call(request).Single();
            var moved = message.Element(Ews.M + "Items")?.Elements().FirstOrDefault();
            return moved == null ? null : Item.FromXml(this, moved);
        }
    }
}
