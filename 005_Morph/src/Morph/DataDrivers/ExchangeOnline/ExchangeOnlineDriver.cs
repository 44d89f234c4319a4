/*
 * Sends, reads, flags, moves and organises mail and mail folders in one mailbox through HTTP
 * calls, sharing a single HttpClient among three request services that differ only in how they
 * authorise. Most public operations first pass EnsureMailFetchingPermissions, then build a URL
 * rooted at either the signed-in user or a configured mailbox via GetMailboxOwnerId and
 * BuildOwnedEndpoint, and send it through service. Message ids cross the public boundary in an
 * optionally sanitised form and are restored before use, then paired with a cached folder id from
 * customHeaders. Sending chooses between one inline request and a draft-then-attach-then-send
 * sequence by total attachment size, and large attachments go through a chunked upload session on
 * uploadService, which is configured with no authorization. The two query executors page by
 * following next links, and the filtered one counts matches in a MessageFilterState so it can stop
 * once enough are found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Newtonsoft.Json.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.ExchangeOnline.Dto;
using Morph.DataDrivers.Integrators;
using HttpMethod = System.Net.Http.HttpMethod;

namespace Morph.DataDrivers.ExchangeOnline
{
    public sealed partial class ExchangeOnlineDriver : IDisposable
    {
        /// <summary>
        /// Connector settings read throughout: authentication type, authorization flag, custom
        /// mailbox, scope flags, and whether ids are exchanged in sanitised form.
        /// </summary>
        readonly ExchangeOnlineDataConnector opt;
        /// <summary>
        /// Single HttpClient shared by all three request services; Dispose releases it and sets the
        /// field to null.
        /// </summary>
        HttpClient client;
        Common.Azure.AzureInteractiveAuthenticator authenticator;
        readonly QueryExecutor pagedExecutor;
        /// <summary>
        /// Authenticated request service used for every JSON call in this file.
        /// </summary>
        readonly IntegratorRequestService service;
        /// <summary>
        /// Built with the same settings as service but with no authorization; it is used only for
        /// the PUTs to the upload URL returned by an attachment upload session.
        /// </summary>
        readonly IntegratorRequestService uploadService;
        readonly QueryExecutor filteredExecutor;
        /// <summary>
        /// Maps a message id, compared ordinally and case-sensitively, to a folder id;
        /// GetCachedMessageRequestArgs reads it, and a missing entry yields a null folder id.
        /// </summary>
        readonly ConcurrentDictionary<string, string> customHeaders = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        public ExchangeOnlineDriver(ExchangeOnlineDataConnector connector)
        {
            opt = connector ?? throw new ArgumentNullException(nameof(connector));
            opt.EnsureAuthorizedOAuth();
            client = new HttpClient();
            // Built from the connector and attached to both authenticated services; Dispose
            // releases it.
            authenticator = ExchangeOnlineAuthenticator.BuildFrom(connector);
            // The three request services share client and the same concurrency, retry and
            // error-service settings; they differ only in the authorization each configures.
            service = IntegratorRequestService.ForClient(client)
                .ConfigureAuth(ConfigureAuth)
                .LimitConcurrency(3)
                .NoThrottling()
                .UsingRfc2616RetryStrategy(3)
                .WithErrorService(new ExchangeOnlineErrorService());
            uploadService = IntegratorRequestService.ForClient(client)
                .ConfigureAuth(builder => builder.NoAuthorization())
                .LimitConcurrency(3)
                .NoThrottling()
                .UsingRfc2616RetryStrategy(3)
                .WithErrorService(new ExchangeOnlineErrorService());
            // Unfiltered paging continues while the response carries a non-null next link and
            // stores that link in QueryArg.Next, which BuildMessagesEndpoint then returns as the
            // next request URL. An empty-string link still counts as present here, unlike in
            // HasMoreResults.
            pagedExecutor = QueryExecutor.Create(service)
                .UseRequestUrl(BuildMessagesEndpoint)
                .UsePaging(
                    (ctx, token) => token.Value<string>(Keys.OdataNextLink) != null,
                    (ctx, token) => ctx.QueryArgs[QueryArg.Next] = token.Value<string>(Keys.OdataNextLink));
            var filteredService = IntegratorRequestService.ForClient(client)
                .ConfigureAuth(ConfigureFilteredQueryAuth)
                .LimitConcurrency(3)
                .NoThrottling()
                .UsingRfc2616RetryStrategy(3)
                .WithErrorService(new ExchangeOnlineErrorService());
            // Filtered paging can stop before the last page once enough matches are counted; see
            // HasMoreResults and CountMatchingMessages.
            filteredExecutor = QueryExecutor.Create(filteredService)
                .UseRequestUrl(BuildMessagesEndpoint)
                .UsePaging(HasMoreResults, CountMatchingMessages);
        }

        /// <summary>
        /// Prefer header sets passed to WithRequestHeaders; each pairs the Prefer header name with
        /// one or more values.
        /// </summary>
        static readonly Tuple<string, IEnumerable<string>>[] PreferHeaderForReadingHtml = {
            Tuple.Create(Keys.Prefer, (IEnumerable<string>) new[] { StringLiteral.ExchangePreferHeaderIdAndBodyGlobe })
        };

        static readonly Tuple<string, IEnumerable<string>>[] PreferHeadersForReadingMessages = {
            Tuple.Create(Keys.Prefer, (IEnumerable<string>) new[] {
                StringLiteral.ExchangePreferHeaderOutlookId,
                StringLiteral.ExchangePreferHeaderIdType,
            })
        };

        static readonly Tuple<string, IEnumerable<string>>[] PreferHeaderForSendingPlainText = {
            Tuple.Create(Keys.Prefer, (IEnumerable<string>) new[] { StringLiteral.ExchangePreferHeaderIdAndBodyText })
        };

        /// <summary>
        /// Extensions treated as images by IsIgnoredImageAttachment; the comparer ignores case, so
        /// the letter case of a file's extension does not matter.
        /// </summary>
        static readonly HashSet<string> ignoredImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            FileExtensions.Bmp,
            FileExtensions.Gif,
            FileExtensions.Ico,
            FileExtensions.Jpeg,
            FileExtensions.Jpg,
            FileExtensions.Png,
            FileExtensions.Tif,
            FileExtensions.Tiff
        };

        /// <summary>
        /// Once a page has set QueryArg.Next, that link is returned verbatim, so later pages use
        /// the absolute URL from the response; the first request joins ServiceRoot with the
        /// required Endpoint argument.
        /// </summary>
        string BuildMessagesEndpoint(IntegratorContext context) {
            if (context.QueryArgs.Contains(QueryArg.Next)) return context.QueryArgs[QueryArg.Next];
            return PropertyNames.ServiceRoot + context.QueryArgs.GetRequired(QueryArg.Endpoint, null);
        }

        /// <summary>
        /// Decides whether the filtered executor fetches another page. A blank or missing next link
        /// always stops. With a MessageFilterState that has a max count, paging continues only
        /// while fewer matches have been counted: max 10 with 7 matched continues, with 10 matched
        /// stops. Without a filter or a max count, every non-blank next link is followed.
        /// </summary>
        static bool HasMoreResults(IntegratorContext context, JToken token) {
            if (string.IsNullOrWhiteSpace(token.Value<string>(Keys.OdataNextLink))) return false;
            var filter = context.FilterArgs.GetFilteringProperty<MessageFilterState>();
            var maxCount = filter?.GetMaxCount();
            if (maxCount.HasValue) return filter.GetMatchCount() < maxCount.GetValueOrDefault();
            return true;
        }

        /// <summary>
        /// Counts matching messages on one page into the MessageFilterState, then records the next
        /// link. Counting happens only when a max count is set; each item under Keys.ValueItems is
        /// deserialised and tested by MatchesListFilters. The count accumulates across pages
        /// because it lives on the filter state and is never reset here.
        /// </summary>
        static void CountMatchingMessages(IntegratorContext context, JToken token) {
            var filter = context.FilterArgs.GetFilteringProperty<MessageFilterState>();
            if (filter != null && filter.GetMaxCount().HasValue) {
                foreach (var item in token.SelectTokens(Keys.ValueItems)) {
                    var message = item.ToObject<ExchangeOnlineMessage>();
                    if (message != null && MatchesListFilters(message, filter.GetSenderFilter(), filter.GetSubjectFilter())) {
                        filter.SetMatchCount(filter.GetMatchCount() + 1);
                    }
                }
            }

            // Stored unconditionally, including null or blank on the last page.
            context.QueryArgs[QueryArg.Next] = token.Value<string>(Keys.OdataNextLink);
        }

        /// <summary>
        /// Guard run at the start of most public operations. Only the delegated multitenant
        /// provided-account type is accepted, and the type check precedes the authorization check,
        /// so a wrong type is reported even when no authorization has happened.
        /// </summary>
        void EnsureMailFetchingPermissions() {
            if (opt.AuthenticationType != ExchangeOnlineAuthenticationType.ProvidedAccountDelegatedMultitenant) {
                throw new Exception($"{StringLiteral.ExchangeOnlyDelegatedAccessEmailsError}{opt.AuthenticationType}{StringLiteral.ExchangeOnlyDelegatedAccessEmailsErrorMiddle}" + StringLiteral.ExchangeOnlyDelegatedAccessEmailsErrorHint);
            }

            if (!opt.WasAuthorized) {
                throw new Exception(StringLiteral.ExchangeMissingAccessToken);
            }
        }

        /// <summary>
        /// Returns the path prefix for the mailbox owner: the 'me' form unless a custom mailbox is
        /// enabled and non-blank, otherwise the users form with the trimmed mailbox escaped, e.g. '
        /// shared box ' becomes 'shared%20box'.
        /// </summary>
        string GetMailboxOwnerId() {
            if (!opt.UseCustomMailbox || string.IsNullOrWhiteSpace(opt.Mailbox)) return PropertyNames.MailOwnerIdMe;
            return PropertyNames.MailOwnerIdUsers + Uri.EscapeDataString(opt.Mailbox.Trim());
        }

        /// <summary>
        /// Joins the service root, the owner prefix and the endpoint with Keys.ExchangeUData
        /// between them; leading slashes are stripped from endpoint, so '/x' and 'x' produce the
        /// same URL.
        /// </summary>
        string BuildOwnedEndpoint(string endpoint) {
            return PropertyNames.GraphServiceRoot + Keys.ExchangeUData + GetMailboxOwnerId() + Keys.ExchangeUData + endpoint.TrimStart('/');
        }

        /// <summary>
        /// Rejects null, empty or whitespace ids with an ArgumentException, then percent-escapes
        /// the id so characters such as '/', '+' or '=' stay inside one path segment.
        /// </summary>
        static string EscapeId(string id) {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException(StringLiteral.ExchangeMessageIdMissing, nameof(id));
            return Uri.EscapeDataString(id);
        }

        /// <summary>
        /// Builds a fresh FolderLookupState per call, seeded with the cached folder id for the
        /// message; on a cache miss TryGetValue leaves folderId null, so the state starts with no
        /// folder, and the discovered flag stays false.
        /// </summary>
        FolderLookupState GetCachedMessageRequestArgs(string id) {
            customHeaders.TryGetValue(id, out var folderId);
            var state = new FolderLookupState();
            state.SetFolderId(folderId);
            return state;
        }

        /// <summary>
        /// Treats an ApiException as a scope error only for status 403. The needed scopes are split
        /// from Keys.ScopesNeeded, the scope name is appended, and every entry must be blank or
        /// equal, ignoring case and surrounding spaces, to the read-write, send or shared
        /// read-write value. Because blanks pass, a 403 carrying neither key yields a single null
        /// entry and still counts as a scope error.
        /// </summary>
        static bool IsScopeError(Integrators.ApiException ex) {
            if (ex.Code != 403) return false;
            var scopeName = ex.Data[Keys.ScopeName] as string;
            var scopes = (ex.Data[Keys.ScopesNeeded] as string ?? string.Empty).Split(new[] { StringLiteral.ExchangeScopeSeparator }, StringSplitOptions.RemoveEmptyEntries).Append(scopeName);
            return scopes.All(e => string.IsNullOrWhiteSpace(e) || string.Equals(e.Trim(), ApiActions.ReadWrite, StringComparison.OrdinalIgnoreCase) || string.Equals(e.Trim(), ApiPart.Send, StringComparison.OrdinalIgnoreCase) || string.Equals(e.Trim(), EnablePermissionsWithExchangeOnline365Emails.ScopeMailReadWriteShared, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs op and, on ApiException, records the message id in the exception's Data before
        /// rethrowing with 'throw;', which keeps the original stack trace.
        /// </summary>
        static async Task<T> TryResolveMessage<T>(string id, Func<Task<T>> op) {
            try {
                return await op();
            } catch (Integrators.ApiException ex) {
                ex.Data[Keys.Id] = id;
                throw;
            }
        }

        /// <summary>
        /// Without a discovered folder the path is owner + messages segment + escaped id. With one,
        /// messagesEndpoint holds the folder id; it is checked for blank first so its own error is
        /// raised rather than EscapeId's, and the path becomes owner + mail folders segment +
        /// escaped folder id + messages segment + escaped id. The message id is escaped before
        /// either branch, so a blank id fails first.
        /// </summary>
        string BuildMessagePath(string id, string messagesEndpoint, bool folderDiscovered) {
            var escapedId = EscapeId(id);
            if (!folderDiscovered) return GetMailboxOwnerId() + StringLiteral.ExchangePathMessagesSegment + escapedId;
            if (string.IsNullOrWhiteSpace(messagesEndpoint)) throw new ArgumentException(StringLiteral.ExchangeTargetMailboxMessageFoldersMissing, nameof(messagesEndpoint));
            return $"{GetMailboxOwnerId()}{StringLiteral.ExchangePathMailFoldersSegment}{EscapeId(messagesEndpoint)}{StringLiteral.ExchangePathMessagesSegment}{escapedId}";
        }

        string BuildMessageUri(string id, string messagesEndpoint, bool folderDiscovered) {
            return PropertyNames.ServiceRoot + BuildMessagePath(id, messagesEndpoint, folderDiscovered);
        }

        /// <summary>
        /// Normalises to UTC before formatting with the invariant culture; Local and Unspecified
        /// values both go through ToUniversalTime, which treats Unspecified as local time.
        /// </summary>
        static string FormatFilterDateTime(DateTime value) {
            return (value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime()).ToString(StringLiteral.ExchangeFilterDateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Swaps '/' for '-' and '+' for '_', e.g. 'AAMk+ab/c=' becomes 'AAMk_ab-c='. Blank input
        /// is returned unchanged.
        /// </summary>
        static string SanitiseGraphIdForEws(string id) {
            if (string.IsNullOrWhiteSpace(id)) return id;
            return id.Replace('/', '-').Replace('+', '_');
        }

        /// <summary>
        /// Inverse of SanitiseGraphIdForEws; it restores exactly only ids whose original text
        /// contained no '-' or '_', such as standard base64 text: 'AAMk_ab-c=' becomes
        /// 'AAMk+ab/c='.
        /// </summary>
        static string RestoreGraphIdFromEws(string id) {
            if (string.IsNullOrWhiteSpace(id)) return id;
            return id.Replace('-', '/').Replace('_', '+');
        }

        /// <summary>
        /// The sanitising pair applies only when UseEwsIdOverGraphId is set; otherwise ids pass
        /// through untouched in both directions.
        /// </summary>
        string SanitiseGraphIdForOutput(string id) {
            if (!opt.UseEwsIdOverGraphId) return id;
            return SanitiseGraphIdForEws(id);
        }

        string RestoreGraphIdFromInput(string id) {
            if (!opt.UseEwsIdOverGraphId) return id;
            return RestoreGraphIdFromEws(id);
        }

        /// <summary>
        /// Checks permissions and the argument, then passes both the restored id and the caller's
        /// original id to GetCachedMessageAsync, together with the folder state looked up under the
        /// restored id.
        /// </summary>
        public async Task<ExchangeOnlineMessage> GetMessageAsync(string messageId, CancellationToken token) {
            EnsureMailFetchingPermissions();
            StringUtil.EnsureNonEmptyStringArgument(messageId, nameof(messageId));
            // The id used for the request and the cache lookup is restored from the form the
            // caller passed it in.
            var cachedId = RestoreGraphIdFromInput(messageId);
            var cache = GetCachedMessageRequestArgs(cachedId);
            return await GetCachedMessageAsync(cachedId, messageId, cache, token);
        }

        /// <summary>
        /// Sends a message from the owning mailbox. At least one of To, Cc or Bcc must be
        /// non-blank. A null subject or body becomes an empty string, and each recipient string
        /// becomes a JSON array, which is empty when the string is blank.
        /// </summary>
        public async Task SendMessageAsync(string recipients, string ccRecipients, string bccRecipients, string subject, string body, bool isBodyHtml, Tuple<string, Stream>[] attachments, CancellationToken token) {
            EnsureMailFetchingPermissions();
            if (string.IsNullOrWhiteSpace(recipients) && string.IsNullOrWhiteSpace(ccRecipients) && string.IsNullOrWhiteSpace(bccRecipients)) throw new ArgumentException(StringLiteral.ExchangeRecipientsMissing);
            var messageBody = new JObject {
                [StringLiteral.ExchangeSubject] = subject ?? string.Empty,
                [StringLiteral.ExchangeBody] = new JObject {
                    [StringLiteral.ExchangeContentType] = isBodyHtml ? StringLiteral.ExchangeContentTypeHtml : StringLiteral.ExchangeContentTypeText,
                    [StringLiteral.ExchangeContent] = body ?? string.Empty
                },
                [StringLiteral.ExchangeToRecipient] = BuildRecipientsJson(recipients),
                [StringLiteral.ExchangeCcRecipient] = BuildRecipientsJson(ccRecipients),
                [StringLiteral.ExchangeBccRecipient] = BuildRecipientsJson(bccRecipients),
            };
            // Every attachment stream is read fully into memory so its length is known before a
            // send path is chosen; the streams are not disposed here and stay owned by the caller.
            var uploadedAttachments = new List<Tuple<string, byte[]>>();
            var requestSize = 0L;
            if (attachments?.Length > 0) {
                // Per-attachment ceiling in bytes; a larger attachment is rejected with
                // NotSupportedException before any request is sent.
                const long maxRequestSize = 157286400L;
                foreach (var attachment in attachments) {
                    token.ThrowIfCancellationRequested();
                    byte[] content;
                    using (MemoryStream ms = new MemoryStream()) {
                        await attachment.Item2.CopyToAsync(ms, 81920, token);
                        content = ms.ToArray();
                    }
                    if (content.Length > maxRequestSize) throw new NotSupportedException(StringLiteral.ExchangeAttachmentTooLarge + attachment.Item1 + StringLiteral.ExchangeAttachmentTooLargeSuffix);
                    // requestSize sums raw byte lengths, measured before the base64 encoding that
                    // inline attachments undergo.
                    requestSize += content.Length;
                    uploadedAttachments.Add(Tuple.Create(attachment.Item1, content));
                }
            }

            // A total raw attachment size of 3145728 bytes or more switches to the draft path.
            // Example: two 2,000,000-byte files total 4,000,000 and go through
            // CreateAndSendDraftMessageAsync, while a single 1,000,000-byte file stays inline.
            // With no attachments requestSize is 0 and the message is sent directly.
            if (requestSize >= 3145728L) {
                await CreateAndSendDraftMessageAsync(messageBody, uploadedAttachments, token);
                return;
            }

            // Small enough for one request, so the attachments are embedded as base64 file
            // attachments in the message body itself.
            if (uploadedAttachments.Count > 0) {
                var attachmentArray = new JArray();
                foreach (var attachment in uploadedAttachments) {
                    attachmentArray.Add(ConvertAttachment(attachment.Item1, attachment.Item2));
                }

                messageBody[StringLiteral.ExchangeAttachments] = attachmentArray;
            }

            // Wraps the message with the save-to-sent-items flag set to true and posts it to the
            // send-mail endpoint.
            var sendMessage = new JObject { [StringLiteral.ExchangeMessage] = messageBody, [StringLiteral.ExchangeSaveToSentItems] = true };
            await service.PostRequest(BuildOwnedEndpoint(ApiParts.SendMail))
                .WithBody(new JsonCommand(sendMessage))
                .ExecuteGetHeaders(token);
        }

        /// <summary>
        /// Builds a file-attachment object carrying the whole content as base64; it is used both
        /// inline and for small uploads to a draft.
        /// </summary>
        static JObject ConvertAttachment(string fileName, byte[] content) {
            return new JObject {
                [StringLiteral.ExchangeOdataType] = StringLiteral.ExchangeFileAttachmentNamespace,
                [StringLiteral.ExchangeName] = fileName,
                [StringLiteral.ExchangeContentBytes] = Convert.ToBase64String(content)
            };
        }

        /// <summary>
        /// Three-step send for large payloads: create a draft with the message body, attach each
        /// file to it, then post the send action for that draft. Attachments are added while the
        /// message is still a draft. The draft id from the creation call is required; without it
        /// the method throws before uploading anything.
        /// </summary>
        async Task CreateAndSendDraftMessageAsync(JObject body, List<Tuple<string, byte[]>> attachments, CancellationToken token) {
            var message = await service.PostRequest(BuildOwnedEndpoint(ApiParts.Messages))
                .WithBody(new JsonCommand(body))
                .WithRequestHeaders(PreferHeaderForReadingHtml)
                .Execute<ExchangeOnlineMessage>(token);
            if (string.IsNullOrWhiteSpace(message?.Id)) {
                throw new Exception(StringLiteral.ExchangeFailedToResolveSentMessagePath);
            }

            foreach (var attachment in attachments) {
                token.ThrowIfCancellationRequested();
                // Files under 3145728 bytes go in one base64 POST, larger ones through an upload
                // session; in the 4,000,000-byte example both 2,000,000-byte files use
                // UploadAttachmentAsync.
                if (attachment.Item2.Length < 3145728L) {
                    await UploadAttachmentAsync(message.Id, attachment.Item1, attachment.Item2, token);
                } else {
                    await UploadLargeAttachmentAsync(message.Id, attachment.Item1, attachment.Item2, token);
                }
            }

            await service.PostRequest(BuildOwnedEndpoint(StringLiteral.ExchangeMessages + EscapeId(message.Id) + StringLiteral.ExchangePathSendSegment))
                .NoBody()
                .ExecuteGetHeaders(token);
        }

        /// <summary>
        /// Posts one base64 file attachment to the draft's attachments collection; the returned
        /// object is discarded.
        /// </summary>
        async Task UploadAttachmentAsync(string messageId, string fileName, byte[] content, CancellationToken token) {
            await service.PostRequest(BuildOwnedEndpoint(StringLiteral.ExchangeMessages + EscapeId(messageId) + StringLiteral.ExchangePathAttachmentsSegment))
                .WithBody(new JsonCommand(ConvertAttachment(fileName, content)))
                .Execute<JObject>(token);
        }

        /// <summary>
        /// Opens an upload session for the named file and its total size, then sends the bytes to
        /// the session's upload URL in chunks. A session response without an upload URL aborts with
        /// an error naming the file.
        /// </summary>
        async Task UploadLargeAttachmentAsync(string messageId, string fileName, byte[] content, CancellationToken token) {
            var createSessionBody = new JObject {
                [StringLiteral.ExchangeAttachmentItem] = new JObject {
                    [Keys.Type] = StringLiteral.ExchangeAttachmentTypeFile,
                    [StringLiteral.ExchangeName] = fileName,
                    [StringLiteral.ExchangeSize] = (long)content.Length
                }
            };
            var rawSession = await service.PostRequest(BuildOwnedEndpoint(StringLiteral.ExchangeMessages + EscapeId(messageId) + EwsPathsWithinExchangeOnline.ExchangeCreateAttachmentUploadSessionPath))
                .WithBody(new JsonCommand(createSessionBody))
                .Execute<JObject>(token);
            var uploadUrl = rawSession?.Value<string>(StringLiteral.ExchangeUploadUrl);
            if (string.IsNullOrWhiteSpace(uploadUrl)) throw new Exception(StringLiteral.ExchangeAttachmentUploadSessionMissingUrlPrefix + fileName + StringLiteral.ExchangeAttachmentUploadSessionMissingUrlSuffix);

            await UploadChunksAsync(uploadUrl, content, token);
        }

        /// <summary>
        /// PUTs content to uploadUrl in slices of at most 2097152 bytes, each with a Content-Range
        /// of first-last/total. For 5,000,000 bytes the ranges are 0-2097151, 2097152-4194303 and
        /// 4194304-4999999. Chunks go strictly one after another, because offset advances only
        /// after each PUT completes.
        /// </summary>
        async Task UploadChunksAsync(string uploadUrl, byte[] content, CancellationToken token) {
            const long resumableBitSize = 2097152L;
            long offset = 0;
            while (offset < content.Length) {
                token.ThrowIfCancellationRequested();
                var chunkLength = (int)Math.Min(resumableBitSize, content.Length - offset);
                var chunkEnd = offset + chunkLength - 1;
                // A read-only MemoryStream over the slice of the existing array, so the chunk is
                // not copied; the checked cast cannot overflow because offset stays below
                // content.Length.
                using var chunkStream = new MemoryStream(content, checked((int)offset), chunkLength, false);
                using var chunkContent = new StreamContent(chunkStream);
                chunkContent.Headers.ContentType = new MediaTypeHeaderValue(StringLiteral.ExchangeAttachmentUploadRequestContentType);
                chunkContent.Headers.ContentLength = chunkLength;
                chunkContent.Headers.ContentRange = new ContentRangeHeaderValue(offset, chunkEnd, content.Length);
                var uploadBody = new ContentCommand(chunkContent, false);
                // Sent through uploadService, which adds no authorization to the request.
                await uploadService.CustomRequest(uploadUrl, HttpMethod.Put)
                    .WithBody(uploadBody)
                    .ExecuteGetHeaders(token);
                offset += chunkLength;
            }
        }

        /// <summary>
        /// Both read-state changes send a single isRead field to UpdateMessageAsync.
        /// </summary>
        public Task<ExchangeOnlineMessage> MarkMessageAsReadAsync(string messageId, CancellationToken token) {
            return UpdateMessageAsync(messageId, new JObject { [StringLiteral.ExchangeIsRead] = true }, token);
        }

        public Task<ExchangeOnlineMessage> MarkMessageAsUnreadAsync(string messageId, CancellationToken token) {
            return UpdateMessageAsync(messageId, new JObject { [StringLiteral.ExchangeIsRead] = false }, token);
        }

        /// <summary>
        /// Trashing moves the message to the deleted-items folder id rather than deleting it.
        /// </summary>
        public Task<ExchangeOnlineMessage> TrashMessageAsync(string messageId, CancellationToken token) {
            return MoveMessageToFolderAsync(messageId, PropertyNames.ExchangeDeletedItemsFolderId, token);
        }

        /// <summary>
        /// A 404 from the service and a null result are both reported as
        /// MailFolderNotFoundException; other ApiExceptions propagate unchanged.
        /// </summary>
        public async Task<ExchangeOnlineMailFolder> GetMailFolderAsync(string folderId, CancellationToken token) {
            EnsureMailFetchingPermissions();
            StringUtil.EnsureNonEmptyStringArgument(folderId, nameof(folderId));
            try {
                var folder = await service.GetRequest(BuildOwnedEndpoint(StringLiteral.ExchangeMailFolders + EscapeId(folderId) + StringLiteral.ExchangeMailFolderQuerySuffix))
                    .Execute<ExchangeOnlineMailFolder>(token);
                return folder ?? throw new MailFolderNotFoundException(folderId);
            } catch (Integrators.ApiException ex) when (ex.Code == 404) {
                throw new MailFolderNotFoundException(folderId);
            }
        }

        public Task<ExchangeOnlineMailFolder> GetInboxFolderAsync(CancellationToken token) {
            return GetMailFolderAsync(Keys.ExchangeFolderIdInbox, token);
        }

        /// <summary>
        /// Fallback after a folder discovery call failed. Only when IsScopeError accepts the
        /// original error is the folder tree walked by display-name path, and a match is returned.
        /// If the walk finds nothing, or the error is not a scope error, the original exception is
        /// rethrown with its stack trace preserved. An ApiException raised during the walk is
        /// rethrown with the original error attached under Keys.DiscoveryError.
        /// </summary>
        public async Task<ExchangeOnlineMailFolder> FindMailFolderAfterDiscoveryFailureAsync(string path, Integrators.ApiException discoveryError, CancellationToken token) {
            if (IsScopeError(discoveryError)) {
                try {
                    var folders = await ListRootMailFoldersAsync(token);
                    var match = await ResolvePath(folders, path);
                    if (match != null) return match;
                } catch (Integrators.ApiException ex) {
                    ex.Data[Keys.DiscoveryError] = discoveryError;
                    throw;
                }
            }

            ExceptionDispatchInfo.Capture(discoveryError).Throw();
            // Throw never returns, so this line is never reached; it only gives the method a
            // return on this path.
            return null;

            // Resolves remainingPath against one level of folders. Each display name has every
            // Keys.ExchangeUData replaced first, so a name containing the separator cannot be
            // mistaken for a path step. An exact match takes the folder; a match followed by the
            // separator recurses into its children with the rest of the path, which Substring(+1)
            // treats as a one-character separator. Folders reporting no children are not
            // descended. If two siblings both resolve, the path is ambiguous and an exception is
            // thrown.
            async Task<ExchangeOnlineMailFolder> ResolvePath(ExchangeOnlineMailFolder[] candidates, string remainingPath) {
                ExchangeOnlineMailFolder found = null;
                foreach (var folder in candidates.Where(ShouldIncludeFolder)) {
                    token.ThrowIfCancellationRequested();
                    var folderName = folder.DisplayName.Replace(Keys.ExchangeUData, StringLiteral.ExchangeFolderNameSlashReplacement);
                    ExchangeOnlineMailFolder candidate = null;
                    if (string.Equals(remainingPath, folderName, StringComparison.Ordinal)) {
                        candidate = folder;
                    } else if (remainingPath.StartsWith(folderName + Keys.ExchangeUData, StringComparison.Ordinal) && folder.ChildFolderCount.GetValueOrDefault() > 0) {
                        var childFolders = await ListChildMailFoldersAsync(folder.Id, token);
                        candidate = await ResolvePath(childFolders, remainingPath.Substring(folderName.Length + 1));
                    }

                    if (candidate != null) {
                        if (found != null) throw new Exception(StringLiteral.ExchangeAmbiguousFolderPathPrefix + path + StringLiteral.ExchangeAmbiguousFolderPathSuffix);
                        found = candidate;
                    }
                }

                return found;
            }
        }

        /// <summary>
        /// Breadth-first walk of the whole folder tree: roots first, then the children of each
        /// queued parent. Any folder reporting children is queued even when ShouldIncludeFolder
        /// excludes it, so included descendants of excluded folders are still returned; a missing
        /// child count counts as zero.
        /// </summary>
        public async Task<ExchangeOnlineMailFolder[]> ListAllMailFoldersAsync(CancellationToken token) {
            var folders = new List<ExchangeOnlineMailFolder>();
            var queue = new Queue<ExchangeOnlineMailFolder>();

            var rootFolders = await ListRootMailFoldersAsync(token);
            foreach (var folder in rootFolders) {
                if (ShouldIncludeFolder(folder)) folders.Add(folder);
                if (folder.ChildFolderCount.GetValueOrDefault() > 0) queue.Enqueue(folder);
            }

            while (queue.Count > 0) {
                token.ThrowIfCancellationRequested();
                var parent = queue.Dequeue();
                var childFolders = await ListChildMailFoldersAsync(parent.Id, token);
                foreach (var folder in childFolders) {
                    if (ShouldIncludeFolder(folder)) folders.Add(folder);
                    if (folder.ChildFolderCount.GetValueOrDefault() > 0) queue.Enqueue(folder);
                }
            }

            return folders.ToArray();
        }

        /// <summary>
        /// A blank parentFolderId creates a top-level folder in the mail folders collection;
        /// otherwise the folder is created under the escaped parent id. A null result becomes an
        /// exception naming the display name.
        /// </summary>
        public async Task<ExchangeOnlineMailFolder> CreateMailFolderAsync(string displayName, string parentFolderId, CancellationToken token) {
            EnsureMailFetchingPermissions();
            StringUtil.EnsureNonEmptyStringArgument(displayName, nameof(displayName));
            var endpoint = string.IsNullOrWhiteSpace(parentFolderId)
                ? BuildOwnedEndpoint(StringLiteral.ExchangeMailFoldersCollection)
                : BuildOwnedEndpoint(StringLiteral.ExchangeMailFolders + EscapeId(parentFolderId) + StringLiteral.ExchangePathChildFoldersSegment);
            var createdFolder = await service.PostRequest(endpoint)
                .WithBody(new JsonCommand(new JObject { [StringLiteral.ExchangeDisplayName] = displayName }))
                .Execute<ExchangeOnlineMailFolder>(token);
            return createdFolder ?? throw new Exception(StringLiteral.ExchangeFolderCreateNoResultPrefix + displayName + StringLiteral.ExchangeFolderCreateNoResultSuffix);
        }

        /// <summary>
        /// Sends a PATCH carrying only the new display name; a null result becomes an exception
        /// naming the folder id.
        /// </summary>
        public async Task<ExchangeOnlineMailFolder> RenameMailFolderAsync(string folderId, string newDisplayName, CancellationToken token) {
            EnsureMailFetchingPermissions();
            StringUtil.EnsureNonEmptyStringArgument(folderId, nameof(folderId));
            StringUtil.EnsureNonEmptyStringArgument(newDisplayName, nameof(newDisplayName));
            var renamedFolder = await service.CustomRequest(BuildOwnedEndpoint(StringLiteral.ExchangeMailFolders + EscapeId(folderId)), new HttpMethod(StringLiteral.ExchangeHttpMethodPatch))
                .WithBody(new JsonCommand(new JObject { [StringLiteral.ExchangeDisplayName] = newDisplayName }))
                .Execute<ExchangeOnlineMailFolder>(token);
            return renamedFolder ?? throw new Exception(StringLiteral.ExchangeFolderRenameNoResultPrefix + folderId + StringLiteral.ExchangeFolderRenameNoResultSuffix);
        }

        /// <summary>
        /// Client-side filter in which both criteria are case-insensitive substring tests and a
        /// blank criterion always passes; a null subject is tested as empty text. The sender
        /// criterion passes if it appears in either the display name or the address, e.g. 'smith'
        /// matches a sender named 'Ann Smith' even when the address lacks it.
        /// </summary>
        static bool MatchesListFilters(ExchangeOnlineMessage message, string senderContains, string subjectContains) {
            if (message == null) return false;

            if (!string.IsNullOrWhiteSpace(subjectContains) && (message.Subject ?? string.Empty).IndexOf(subjectContains, StringComparison.OrdinalIgnoreCase) < 0) return false;

            if (!string.IsNullOrWhiteSpace(senderContains)) {
                var displayName = message.From?.EmailAddress?.Name ?? string.Empty;
                var address = message.From?.EmailAddress?.Address ?? string.Empty;
                if (displayName.IndexOf(senderContains, StringComparison.OrdinalIgnoreCase) < 0
                    && address.IndexOf(senderContains, StringComparison.OrdinalIgnoreCase) < 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Same id handling as GetMessageAsync: restore the caller's id, then look up its cached
        /// folder before resolving attachments.
        /// </summary>
        public async Task<ExchangeOnlineAttachment[]> ListAttachmentsAsync(string messageId, CancellationToken token) {
            EnsureMailFetchingPermissions();
            StringUtil.EnsureNonEmptyStringArgument(messageId, nameof(messageId));
            var cachedId = RestoreGraphIdFromInput(messageId);
            var cache = GetCachedMessageRequestArgs(cachedId);
            return await TryResolveAttachments(cachedId, cache, token);
        }

        /// <summary>
        /// Reference attachments are never counted; with ignoreImages set, attachments recognised
        /// as images by MIME type or extension are skipped too. A 404 from listing means no
        /// attachments only when the exception carries no Keys.FileName entry; every other error
        /// propagates.
        /// </summary>
        public async Task<bool> CheckMessageHasAttachmentsAsync(string messageId, bool ignoreImages, CancellationToken token) {
            try {
                var attachments = await ListAttachmentsAsync(messageId, token);
                return attachments
                    .Where(e => !e.IsReferenceAttachment)
                    .Any(e => !ignoreImages || !IsIgnoredImageAttachment(e));
            } catch (Integrators.ApiException ex) when (ex.Code == 404 && !ex.Data.Contains(Keys.FileName)) {
                return false;
            }
        }

        /// <summary>
        /// Content type is checked first, so an image MIME type decides regardless of the name;
        /// otherwise the name's extension is looked up in ignoredImageExtensions. A null attachment
        /// or a blank name is not treated as an image.
        /// </summary>
        static bool IsIgnoredImageAttachment(ExchangeOnlineAttachment attachment) {
            if (attachment == null) return false;
            if (!string.IsNullOrWhiteSpace(attachment.ContentType) && attachment.ContentType.StartsWith(StringLiteral.ExchangeImageMimePrefix, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            if (string.IsNullOrWhiteSpace(attachment.Name)) return false;
            var extension = Path.GetExtension(attachment.Name);
            return ignoredImageExtensions.Contains(extension);
        }

        /// <summary>
        /// Returns the profile's mail address, falling back to the user principal name when mail is
        /// blank. The request goes to ApiParts.ExchangeUMe directly rather than through
        /// BuildOwnedEndpoint, so the custom mailbox setting does not change it.
        /// </summary>
        async Task<string> GetMailboxOwnerDisplayNameAsync(CancellationToken token) {
            EnsureMailFetchingPermissions();
            var user = await service.GetRequest(ApiParts.ExchangeUMe)
                .Execute<ExchangeOnlineUser>(token);
            if (user == null) throw new Exception(StringLiteral.ExchangeMailboxProfileMissing);
            return !string.IsNullOrWhiteSpace(user.Mail) ? user.Mail : user.UserPrincipalName;
        }

        /// <summary>
        /// The probe depends on the granted scopes. With a custom mailbox only the shared scopes
        /// count; otherwise either the own or the shared scope does. Read-write access is probed by
        /// fetching the Inbox folder and requiring an id, send-only access by resolving the owner's
        /// profile, and with neither scope the connection is rejected.
        /// </summary>
        public async Task TestConnectionAsync(CancellationToken token) {
            EnsureMailFetchingPermissions();
            if (opt.UseCustomMailbox ? opt.ScopeMailReadWriteShared : (opt.ScopeMailReadWrite || opt.ScopeMailReadWriteShared)) {
                var folder = await service.GetRequest(BuildOwnedEndpoint(ApiParts.InboxMailFolder))
                    .Execute<ExchangeOnlineMailFolder>(token);
                if (string.IsNullOrWhiteSpace(folder?.Id)) {
                    throw new Exception(StringLiteral.ExchangeTargetMailboxScopeProbe);
                }
            } else if (opt.UseCustomMailbox ? opt.ScopeMailSendShared : (opt.ScopeMailSend || opt.ScopeMailSendShared)) {
                var displayName = await GetMailboxOwnerDisplayNameAsync(token);
                if (string.IsNullOrWhiteSpace(displayName)) {
                    throw new Exception(StringLiteral.ExchangeMailboxOwnerMissing);
                }
            } else {
                throw new Exception(StringLiteral.ExchangeDataConnectionWithout);
            }
        }

        /// <summary>
        /// Disposes the client and authenticator and clears both fields, so a second Dispose call
        /// does nothing more.
        /// </summary>
        public void Dispose() {
            client?.Dispose();
            client = null;
            authenticator?.Dispose();
            authenticator = null;
        }

        /// <summary>
        /// Both authenticated services attach the same authenticator built in the constructor.
        /// </summary>
        void ConfigureAuth(IAuthBuilder builder) {
            builder.UseAzureAuthenticator(authenticator);
        }

        void ConfigureFilteredQueryAuth(IAuthBuilder builder) {
            builder.UseAzureAuthenticator(authenticator);
        }

        /// <summary>
        /// Parses the recipient string with MimeKit and maps each mailbox to an emailAddress object
        /// holding the address and, when non-blank, the display name. Blank input gives an empty
        /// array; unparsable input throws with the raw text in the message.
        /// </summary>
        internal static JArray BuildRecipientsJson(string recipients) {
            var array = new JArray();
            if (string.IsNullOrWhiteSpace(recipients)) return array;
            if (!InternetAddressList.TryParse(recipients, out var list)) throw new Exception(StringLiteral.ExchangeInvalidRecipientsPrefix + recipients + StringLiteral.ExchangeInvalidRecipientsSuffix);
            foreach (var mailbox in list.Mailboxes) {
                var emailAddress = new JObject { [Keys.Address] = mailbox.Address };
                if (!string.IsNullOrWhiteSpace(mailbox.Name)) emailAddress[StringLiteral.ExchangeName] = mailbox.Name;
                array.Add(new JObject { [Keys.EmailAddress] = emailAddress });
            }

            return array;
        }

        /// <summary>
        /// Per-query state for filtered paging: an optional max count, the running number of
        /// client-side matches, and the subject and sender substrings. Counting is active only when
        /// maxCount has a value.
        /// </summary>
        sealed class MessageFilterState {
            int? maxCount;
            int matchCount;
            string subjectFilter;
            string senderFilter;

            public int? GetMaxCount() {
                return maxCount;
            }

            public void SetMaxCount(int? value) {
                maxCount = value;
            }

            public int GetMatchCount() {
                return matchCount;
            }

            public void SetMatchCount(int value) {
                matchCount = value;
            }

            public string GetSubjectFilter() {
                return subjectFilter;
            }

            public void SetSubjectFilter(string value) {
                subjectFilter = value;
            }

            public string GetSenderFilter() {
                return senderFilter;
            }

            public void SetSenderFilter(string value) {
                senderFilter = value;
            }
        }

        /// <summary>
        /// Per-request lookup state for one message: its folder id, whether that folder was
        /// discovered, and the API errors collected. GetErrors returns the live list, so callers
        /// add errors to this state directly.
        /// </summary>
        sealed class FolderLookupState {
            string folderId;
            bool discovered;
            readonly List<Integrators.ApiException> errors = new List<Integrators.ApiException>();

            public string GetFolderId() {
                return folderId;
            }

            public void SetFolderId(string value) {
                folderId = value;
            }

            public bool IsDiscovered() {
                return discovered;
            }

            public void SetDiscovered(bool value) {
                discovered = value;
            }

            public List<Integrators.ApiException> GetErrors() {
                return errors;
            }
        }
    }
}
