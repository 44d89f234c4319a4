using System.Net.Http.Headers;
using System.Text;
using Morph.CSContracts;
using MimeKit;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.CSContracts.ProjectSignatures;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;

namespace Morph.DataDrivers.GoogleApi.Gmail;

public class GmailDriver : IDisposable
{
    public GmailDriver( GmailDataConnector connector )
    {
        _dc = connector ?? throw new ArgumentNullException( nameof( connector ) );

        _httpClient =
            new HttpClient(
                new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip } );

        // Requests through _service get OAuth with three token retries, the connector's throttle
        // and a fallback retry strategy; Gmail errors are mapped by GmailErrorService.
        _service = IntegratorRequestService
            .ForClient( _httpClient )
            .ConfigureAuth( auth =>
                auth.UseOAuth2( _dc )
                    .WithAccessTokenResilience( 3 ) )
            .WithThrottle( _dc.Throttle.Value )
            .UsingFallbackRetryStrategy( 2000, 1000, 3 )
            .WithErrorService( new GmailErrorService() );

        // The first page URL is built from the Endpoint query argument; later pages reuse the
        // stored Next value. Paging continues while the response carries nextPageToken, whose
        // value replaces Next.
        _pager = QueryExecutor
            .Create( _service )
            .CreateUriIntegrator( _ =>
                _.QueryArgs.Contains( QueryArg.Next )
                    ? _.QueryArgs[ QueryArg.Next ]
                    : $"v1/users/{_dc.SenderEmail}/messages?"
                      +
                      $"{_.QueryArgs.GetRequired( QueryArg.Endpoint, null )}" )
            .AddResponseHandler( ( ctx, it ) =>
                it.Value<string>( "nextPageToken" ) != null,
                ( ctx, it ) =>
                    ctx.QueryArgs[ QueryArg.Next ] =
                        it.Value<string>(
                            "nextPageToken" ) );
    }

    private readonly GmailDataConnector _dc;
    private          HttpClient         _httpClient;

    private readonly QueryExecutor            _pager;
    private readonly IntegratorRequestService _service;

    private void GuardAccess()
    {
        // Only the default authentication type is allowed; every other type is rejected before any
        // request is made.
        if ( _dc.AuthenticationType != default( GmailAuthenticationType ) )
            throw new Exception(
                $"Connection {_dc.AuthenticationType} cannot fulfil this Integrator request since it does not have the required access level!" );
    }

    /// <summary>
    /// Gets the specified message as it is in the current state on the remote mail server
    /// </summary>
    /// <param name="messageId">Message ID</param>
	/// <param name="token">Cancellation token</param>
    /// <returns>Message</returns>
    public async Task<GmMessage> GetMessageAsync( string messageId, CancellationToken token )
    {
        GuardAccess();

        GmMessage response =
            await _service
                .GetRequest( $"/v1/users/{_dc.SenderEmail}/messages/{messageId}" )
                .Execute<GmMessage>( token );

        if ( response == null )
            throw new MailMessageNotFoundException();

        return response;
    }

    /// <summary>
    /// Marks a message as read
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Metadata of the message</returns>
    public Task<GmMessage> MarkMessageAsRead( string messageId, CancellationToken token )
    {
        JObject commandBody =
            new()
            {
                [ "removeLabelIds" ] = new JArray( "UNREAD" ) // remove UNREAD: = "Mark as read"
            };

        return ModifyLabels( messageId, commandBody, token );
    }

    /// <summary>
    /// Marks a message as unread
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Metadata of the message</returns>
    public Task<GmMessage> MarkMessageAsUnread( string messageId, CancellationToken token )
    {
        GuardAccess();

        JObject commandBody =
            new()
            {
                [ "addLabelIds" ] = new JArray( "UNREAD" ) // add UNREAD: = "Mark as unread"
            };

        return ModifyLabels( messageId, commandBody, token );
    }

    /// <summary>
    /// Moves the specified message into the specified folder
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="fromFolder">Source folder</param>
    /// <param name="toFolder">Destination folder</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Metadata of the message</returns>
    public Task<GmMessage> MoveMessageToFolderAsync( string messageId, string fromFolder, string toFolder,
        CancellationToken token )
    {
        GuardAccess();

        JObject commandBody =
            new()
            {
                [ "addLabelIds" ] = new JArray( toFolder ), // add to the destination folder
                [ "removeLabelIds" ] = new JArray( fromFolder ) // remove from the origin folder
            };

        return ModifyLabels( messageId, commandBody, token );
    }

    /// <summary>
    /// Moves the specified message into the trash
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Metadata of the message</returns>
    public async Task<GmMessage> TrashMessageAsync( string messageId, CancellationToken token )
    {
        GuardAccess();

        GmMessage message =
            await _service
                .PostRequest( $"/v1/users/{_dc.SenderEmail}/messages/{messageId}/trash" )
                .NoBody()
                .Execute<GmMessage>( token );

        if ( message == null )
            throw new Exception( $"Cannot trash message {messageId}!" );

        return message;
    }

    /// <summary>
    /// Permanently and forever deletes the specified message
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Operation task</returns>
    public async Task DeleteMessageAsync( string messageId, CancellationToken token )
    {
        GuardAccess();

        _ = await _service
            .DeleteRequest( $"/v1/users/{_dc.SenderEmail}/messages/{messageId}" )
            .NoBody()
            .ExecuteGetHeaders( token );
    }

    /// <summary>
    /// Fetchs the specified message as is in the current state on the remote
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="fetchOnlyMetadata">Fetch message metadata ignoring payload.body.data</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Message</returns>
    public async Task<GmMessage> FetchMessageRaw( string messageId, bool fetchOnlyMetadata,
        CancellationToken token )
    {
        GuardAccess();

        // An empty options dictionary requests the full format; "metadata" omits body data, so
        // part content is not available to callers.
        return await _service
            .GetRequest( $"/v1/users/{_dc.SenderEmail}/messages/{messageId}" )
            .Options( fetchOnlyMetadata
                ? new Dictionary<string, object>
                {
                    [ "format" ] = "metadata"
                }
                : new Dictionary<string, object>() )
            .Execute<GmMessage>( token );
    }

    /// <summary>
    /// Fetchs the specified message as is in the current state on the remote
    /// </summary>
    /// <param name="identity">Message metadata (results from ListMessages)</param>
    /// <param name="fetchOnlyMetadata">Fetch message metadata ignoring payload.body.data</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Message, or null if it does not match the filter</returns>
    public async Task<GmMessage> FetchMessageRaw( GmailMessageIdentity identity,
        bool fetchOnlyMetadata, CancellationToken token )
    {
        GmMessage message =
            await FetchMessageRaw( identity.Message.ID, fetchOnlyMetadata, token );

        // A null result or one rejected by the identity's filter is reported as null, not as an
        // error, so callers treat it as skipped.
        if ( message == null
             ||
             !identity.Filter.MatchesMessage( message ) )
            return null;

        return message;
    }

    /// <summary>
    /// Fetches the specified message (and possibly message content)
    /// </summary>
    /// <param name="identity">Message metadata (results from ListMessages)</param>
    /// <param name="fetchOnlyMetadata">Fetch message metadata ignoring payload.body.data</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Message</returns>
    public async Task<GmFetchedMessage> FetchMessage( GmailMessageIdentity identity,
        bool fetchOnlyMetadata,
        CancellationToken token )
    {
        GmMessage message = await FetchMessageRaw( identity, fetchOnlyMetadata, token );

        return message == null
            ? null
            : GmFetchedMessage.FromGmailMessage( message );
    }

    /// <summary>
    /// Yields the root payload first, then every descendant depth-first; null parts are skipped so
    /// a partial tree still enumerates.
    /// </summary>
    private IEnumerable<GmMessagePart> GetParts( GmMessage message )
    {
        if ( message?.Payload == null )
            yield break;

        yield return message.Payload;

        if ( message.Payload.Parts == null )
            yield break;

        foreach ( GmMessagePart? child in GetParts( message.Payload.Parts ) )
            yield return child;
    }

    private IEnumerable<GmMessagePart> GetParts( IEnumerable<GmMessagePart> parts )
    {
        if ( parts == null )
            yield break;

        foreach ( GmMessagePart? part in parts )
        {
            if ( part == null ) continue;

            yield return part;

            if ( part.Parts == null ) continue;

            foreach ( GmMessagePart? sub in GetParts( part.Parts ) )
                yield return sub;
        }
    }

    /// <summary>
    /// Checks whether a message has attachments in its parts
    /// </summary>
    /// <param name="identity">Message identification</param>
    /// <param name="ignoreImages">If true, disregards message parts with MIME type image/*</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>True if the message has attachments, otherwise False</returns>
    public async Task<bool> CheckMessageHasAttachments( GmailMessageIdentity identity,
        bool ignoreImages,
        CancellationToken token )
    {
        GmMessage m =
            await FetchMessageRaw( identity, false, token );

        if ( m == null )
            return false;

        // A part counts as an attachment only if it has a non-blank attachment ID; inline bodies
        // without an ID are ignored. MimeType must be non-null when ignoreImages is false... only
        // evaluated when ignoreImages is true.
        return GetParts( m )
            .Where( _ => !string.IsNullOrWhiteSpace( _.Body?.AttachmentId ) )
            .Where( _ =>
                !ignoreImages
                || !_.MimeType.StartsWith( "image/" ) )
            .Any();
    }

    /// <summary>
    /// Lists labels available on account
    /// </summary>
    /// <param name="token">Cancellation token</param>
    /// <returns>Labels</returns>
    public async Task<IEnumerable<GmLabel>> ListLabels( CancellationToken token )
    {
        GuardAccess();
        return ( await _service
                .GetRequest( $"/v1/users/{_dc.SenderEmail}/labels" )
                .Execute<GmLabel>( token ) )
            .CollectAllNext();
    }

    /// <summary>
    /// Gets a label with the specified ID
    /// </summary>
    /// <param name="labelId">Label ID</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>A GmLabel with the specified ID, or null</returns>
    public async Task<GmLabel> GetLabel( string labelId, CancellationToken token )
    {
        StringUtil.EnsureNonEmptyStringArgument( labelId, nameof( labelId ) );
        GuardAccess();

        return await _service
            .GetRequest( $"/v1/users/{_dc.SenderEmail}/labels/{labelId}" )
            .Execute<GmLabel>( token );
    }

    /// <summary>
    /// Creates a label with the specified name
    /// </summary>
    /// <param name="labelName">Label name</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Newly created label</returns>
    public async Task<GmLabel> CreateLabel( string labelName, CancellationToken token )
    {
        StringUtil.EnsureNonEmptyStringArgument( labelName, nameof( labelName ) );
        GuardAccess();

        JObject commandBody =
            new()
            {
                [ "name" ] = labelName
            };

        return await _service
            .PostRequest( $"/v1/users/{_dc.SenderEmail}/labels" )
            .WithBody( new JsonCommand( commandBody ) )
            .Execute<GmLabel>( token );
    }

    /// <summary>
    /// Checks whether a label with the specified name exists
    /// </summary>
    /// <param name="labelName">Label name</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>True if the label exists, otherwise False</returns>
    public async Task<bool> EnsureLabelExists( string labelName, CancellationToken token )
    {
        if ( labelName == null )
            throw new ArgumentNullException( nameof( labelName ) );
        try
        {
            // Matching is case-insensitive by name, not by ID; a 404 when listing is treated as
            // "no label" while other errors propagate.
            var exists =
                ( await ListLabels( token ) )
                .Select( _ => _.Name?.ToLowerInvariant() )
                .ToHashSet()
                .Contains( labelName.ToLowerInvariant() );
            return exists;
        }
        catch ( ApiException e ) when ( e.Code == 404 )
        {
            return false;
        }
    }

    /// <summary>
    /// Renames an existing label with the specified ID
    /// </summary>
    /// <param name="labelId">Label ID</param>
    /// <param name="newName">New human-readable label name</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Operation task</returns>
    public async Task RenameLabel( string labelId, string newName, CancellationToken token )
    {
        GuardAccess();

        _ = await _service
            .CustomRequest( $"/v1/users/{_dc.SenderEmail}/labels/{labelId}", HttpMethod.Put )
            .WithBody( new JsonCommand( new JObject( new JProperty( "name", newName ) ) ) )
            .ExecuteGetHeaders( token );
    }

    /// <summary>
    /// Modifies message labels
    /// </summary>
    /// <param name="messageId">Message ID</param>
    /// <param name="commandBody">Command body JSON</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Metadata of the message</returns>
    /// <exception cref="Exception">.NET exception with error message</exception>
    async Task<GmMessage> ModifyLabels( string messageId, JObject commandBody,
        CancellationToken token )
    {
        GuardAccess();

        GmMessage message =
            await _service
                .PostRequest( $"/v1/users/{_dc.SenderEmail}/messages/{messageId}/modify" )
                .WithBody( new JsonCommand( commandBody ) )
                .Execute<GmMessage>( token );

        if ( message == null )
            throw new Exception( $"Cannot modify message {messageId}!" );

        return message;
    }

    /// <summary>
    /// Lower-cases and replaces each listed character with '-', e.g. "Invoices/Q1 (Old)" becomes
    /// "invoices-q1--old-". Characters not listed pass through; a null label throws.
    /// </summary>
    public static string SanitizeLabelName( string label )
    {
        StringBuilder sb = new( label.ToLowerInvariant() );

        return sb
            .Replace( '/', '-' )
            .Replace( '\"', '-' )
            .Replace( '&', '-' )
            .Replace( ' ', '-' )
            .Replace( '(', '-' )
            .Replace( ')', '-' )
            .Replace( '|', '-' )
            .Replace( '{', '-' )
            .Replace( '}', '-' )
            .ToString();
    }

    /// <summary>
    /// Separators are normalized to '/' before GetFileName, so a name like "..\\x\\a.txt" keeps
    /// only "a.txt" and cannot point outside the destination folder.
    /// </summary>
    private static string AttachmentFileName( GmMessagePart part )
    {
        var name = Path.GetFileName( ( part.Filename ?? string.Empty ).Replace( '\\', '/' ) );

        // Blank, "." or ".." names fall back to a SHA-256 hash of the attachment ID, which gives a
        // stable name with no extension.
        return string.IsNullOrWhiteSpace( name ) || name.Trim() == "." || name.Trim() == ".."
            ? part.Body.AttachmentId.ComputeSha256Hash()
            : name;
    }

    /// <summary>
    /// Fetches a particular message and stores its attachments in a given folder
    /// </summary>
    /// <param name="identity">Message identification</param>
    /// <param name="destinationFolder">Destination folder</param>
    /// <param name="fetchImages">True if image/* parts should be treated as attachments</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Fetched message and paths of its attachments</returns>
    public async Task<(GmFetchedMessage Message, string[] attachments)>
        FetchMessageAndStoreAttachments( GmailMessageIdentity identity,
            string destinationFolder,
            bool fetchImages,
            CancellationToken token )
    {
        var gmessage =
            await FetchMessageRaw( identity.Message.ID, false, token );

        if ( gmessage == null )
            return (null, new string[] { });

        var hs = new HashSet<string>();

        var attachmentParts =
            GetParts( gmessage ).Where( _ =>
                    !string.IsNullOrWhiteSpace( _.Body?.AttachmentId )
                    && ( fetchImages
                         || !_.MimeType.StartsWith( "image/" ) ) )
                .Select( _
                    => ( AttId: _?.Body.AttachmentId,
                        TgtLocation:
                        AvoidOverwrite(
                            Path.Combine( destinationFolder, AttachmentFileName( _ ) ) ) ) )
                .ToList();

        // Local function capturing hs; it is called lazily from the Select above, but ToList
        // forces it to run in part order, so numbering is deterministic for a given message.
        string AvoidOverwrite( string path )
        {
            if ( path == null ) throw new ArgumentNullException( nameof( path ) );

            var pi = 0;
            var p0 = path;
            var pd = Path.GetDirectoryName( path ) ?? string.Empty;
            // Names are compared case-insensitively, so "a.pdf" and "A.PDF" in one message become
            // "a.pdf" and "A.1.PDF". Only names within this message are tracked; files already on
            // disk are not checked.
            while ( hs.Contains( path.ToLowerInvariant() ) )
            {
                try
                {
                    var aFn0 = Path.GetFileNameWithoutExtension( p0 );
                    var exFn = Path.GetExtension( p0 );
                    // Suffix is inserted before the extension: "report.pdf" becomes
                    // "report.1.pdf", then "report.2.pdf". The counter keeps rising across loop
                    // passes so each candidate is new.
                    path = Path.Combine( pd, $"{aFn0}.{++pi}{exFn}" );
                }
                catch ( Exception )
                {
                    // Fallback appends the counter to the full original path when the name cannot
                    // be split.
                    path = Path.Combine( pd, $"{p0}.{++pi}" );
                }
            }

            hs.Add( path.ToLowerInvariant() );
            return path;
        }

        var attachmentFiles =
            attachmentParts.Select( ( att, ind )
                    => ( att.TgtLocation, att.AttId ) )
                .ToList();

        // Only target paths are returned; the attachment IDs collected alongside them are not used
        // to download content here.
        return ( GmFetchedMessage.FromGmailMessage( gmessage ), attachmentFiles.Select( _ => _.TgtLocation ).ToArray() );
    }

    /// <summary>
    /// Fetches messages with the specified metadata
    /// </summary>
    /// <param name="emailFolder">
    /// Folder to fetch messages from.
    /// Use either label name or ID. If null, then SpamEmailFolder will be used.
    /// If needed to fetch from multiple folders, separate them with a comma (',').
    /// </param>
    /// <param name="fetchMode">Fetch mode</param>
    /// <param name="lastMessages">
    /// If fetch mode is LastMessages, then
    /// this parameter must provice number of messages to fetch
    /// </param>
    /// <param name="lastHours">
    /// If fetch mode is LastHours, then
    /// this parameter must provide number of hours to fetch
    /// </param>
    /// <param name="afterDateTime">
    /// Fetch messages starting from and including the given date and time
    /// </param>
    /// <param name="messagesReadState">Only fetch messages depending on the read state</param>
    /// <param name="senderContains">Only fetch messages that contain the given string in the sender</param>
    /// <param name="subjectContains">Only fetch messages that contain the given string in Subject</param>
    /// <param name="attachmentsFilter">Only fetch messages that have the given attachment filtering option applied</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Identities of the fetched messages</returns>
    public async Task<GmailMessageIdentity[]> ListMessages( string emailFolder, FetchEmailMode fetchMode,
        int lastMessages, int lastHours,
        DateTime afterDateTime, FetchEmailReadState messagesReadState, string senderContains,
        string subjectContains,
        EmailAttachmentsSimpleFilter attachmentsFilter, CancellationToken token )
    {
        GuardAccess();

        // A zero count or zero hours means nothing to fetch, so no request is sent. Negative
        // values are not rejected here.
        if ( fetchMode == FetchEmailMode.LastMessages
             &&
             lastMessages == 0 )
            return [];

        if ( fetchMode == FetchEmailMode.LastHours
             &&
             lastHours == 0 )
            return [];

        // A null folder falls back to the connector's spam folder; comma-separated entries are
        // trimmed and blanks dropped, so ",," yields no labels.
        string[] folders = [emailFolder ?? _dc.SpamEmailFolder];
        folders = folders.SelectMany( x => x.Split( ',' ) )
            .Select( x => x.Trim() )
            .Where( x => !string.IsNullOrWhiteSpace( x ) )
            .ToArray();

        var options =
            QueryExecutor
                .DigOptions()
                .Option( "userId", p => _dc.SenderEmail )
                .Option( "includeSpamTrash", p => false )
                .Options( new Dictionary<string, object>
                {
                    ["labelIds"] = folders.Select( _ => $"label:{_}" ).ToArray()
                } );

        var qBuilder = new StringBuilder();

        switch ( fetchMode )
        {
            case FetchEmailMode.AfterDateTime:
                // Dates are converted to UTC Unix seconds, the form the "after:" search operator
                // accepts here; e.g. 2 hours before now becomes now minus 7200 seconds.
                var afterDate = afterDateTime
                    .Utc()
                    .ToUnixTimeSeconds()
                    .ToString();
                qBuilder.Append( "after:" + afterDate );
                break;
            case FetchEmailMode.LastHours:
                var afterDate2 = DateTime.UtcNow.AddHours( -1 * lastHours )
                    .ToUnixTimeSeconds()
                    .ToString();
                qBuilder.Append( "after:" + afterDate2 );
                break;
            case FetchEmailMode.LastMessages:
                // LastMessages is enforced only through maxResults; no date filter is added in
                // this mode.
                options = options
                    .Option( "maxResults", p => lastMessages );
                break;
        }

        if ( !string.IsNullOrWhiteSpace( senderContains ) )
        {
            if ( qBuilder.Length > 0 )
                qBuilder.Append( " " );

            // Values are wrapped in quotes so multi-word senders and subjects search as one
            // phrase; embedded quotes are not escaped.
            qBuilder.Append( $"from:\"{senderContains}\"" );
        }

        if ( !string.IsNullOrWhiteSpace( subjectContains ) )
        {
            if ( qBuilder.Length > 0 )
                qBuilder.Append( " " );

            qBuilder.Append( $"subject:\"{subjectContains}\"" );
        }

        switch ( attachmentsFilter )
        {
            case EmailAttachmentsSimpleFilter.Present:
                if ( qBuilder.Length > 0 )
                    qBuilder.Append( " " );
                qBuilder.Append( "has:attachment" );
                break;
        }

        // Option is called without reassigning options, so this relies on it changing the builder
        // in place.
        options
            .Option( "q", p => qBuilder.ToString() );

        IEnumerable<GmMessage> m =
            ( await _pager
                .GetRequest( options )
                .Execute<GmListMessagesMetaResult>( token ) )
            .CollectAllNext()
            ?.CollectAllMessages();

        // A missing result collection becomes an empty list, so the method returns an empty array
        // instead of null.
        IList<GmMessage> mls
            = m?.ToList()
              ?? new List<GmMessage>( Array.Empty<GmMessage>() );

        return mls
            .Select( _ => new GmailMessageIdentity( _,
                new GmFilterToken( fetchMode, lastMessages, lastHours ) ) )
            .ToArray();
    }

    /// <summary>
    /// Fetches messages with the specified metadata
    /// </summary>
    /// <param name="queryParams">list of q query parameters</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Fetched messages</returns>
    public async Task<GmMessage[]> ListMessages( ( string Key, string Value )[] queryParams,
        CancellationToken token )
    {
        GuardAccess();
        var options =
            QueryExecutor
                .DigOptions()
                .Option( "userId", p => _dc.SenderEmail )
                .Option( "includeSpamTrash", p => false )
                .Options( new Dictionary<string, object>
                {
                    ["q"] = string.Join( ';',
                        queryParams
                            .GroupBy( _ => _.Key, ( k, v ) =>
                                k is "labelIds"
                                    ? $"{k}:{( from queryParam in v select queryParam.Value ).StringJoin( '/' )}"
                                    : $"{k}:{( from queryParam in v select $"\"{queryParam.Value}\"" ).StringJoin( ' ' )}"
                            )
                    )
                } );

        return ( await _pager
                .GetRequest( options )
                .Execute<GmListMessagesMetaResult>( token ) )
            .CollectAllMessages()
            .ToArray();
    }

    /// <summary>
    /// Returns the constructed sender mailbox instance via
    /// one of the properties in connector
    /// </summary>
    /// <returns>Sender mailbox</returns>
    /// <exception cref="Exception">Invalid sender address</exception>
    MailboxAddress GetSenderMailbox()
    {
        try
        {
            // The From address depends on IsAccountSender; the API path always uses SenderEmail as
            // the user ID regardless of which address is placed in From.
            return
                _dc.IsAccountSender
                    ? MailboxAddress.Parse( _dc.LoginEmail.Trim() )
                    : MailboxAddress.Parse( _dc.SenderEmail.Trim() );
        }
        catch ( Exception )
        {
            throw new Exception(
                _dc.IsAccountSender
                    ? "Email address specified in connection settings as Login E-mail is invalid!"
                    : "Invalid sender e-mail address specified in Sender E-mail of the data component settings!"
            );
        }
    }

    internal static InternetAddressList ParseAddressList( string addresses )
    {
        // TryParse failure covers the whole list, so one malformed entry rejects all recipients of
        // that field.
        if ( !InternetAddressList.TryParse( addresses, out var adrLst ) )
            throw new Exception(
                $"Cannot parse email addresses: {addresses}!\n" +
                $"Please, do not forget to use comma (',') as a delimiter!" );
        return adrLst;
    }

    /// <summary>
    /// Sends an e-mail
    /// 
    /// The message will be sent from either the Login E-mail
    /// of the connection settings or the Sender E-mail,
    /// depending on whether the account itself is the sender.
    /// </summary>
    /// <param name="recipients">Comma-separated recipient e-mail addresses</param>
    /// <param name="ccRecipients">Comma-separated CC e-mail addresses (can be empty)</param>
    /// <param name="bccRecipients">Comma-separated BCC e-mail addresses (can be empty)</param>
    /// <param name="subject">E-mail subject</param>
    /// <param name="body">E-mail body</param>
    /// <param name="isBodyHtml">True if body is an HTML document, False if it is plain text</param>
    /// <param name="attachments">Attachments to send</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Operation task</returns>
    public async Task SendMessage( string recipients, string ccRecipients, string bccRecipients,
        string subject, string body,
        bool isBodyHtml,
        Tuple<string, Stream>[] attachments, CancellationToken token )
    {
        GuardAccess();

        // Sending requires at least one address across To, CC and BCC; an all-BCC message is
        // accepted.
        if ( string.IsNullOrWhiteSpace( recipients ) &&
             string.IsNullOrWhiteSpace( ccRecipients ) &&
             string.IsNullOrWhiteSpace( bccRecipients ) )

            throw new ArgumentException( message: "Specify at least one recipient, even if it has to go into BCC!" );

        MimeMessage mimeMessage = new()
        {
            Subject = subject
        };

        mimeMessage.From.Add( GetSenderMailbox() );

        if ( !string.IsNullOrWhiteSpace( recipients ) )
            mimeMessage.To.AddRange( ParseAddressList( recipients ) );

        if ( !string.IsNullOrWhiteSpace( ccRecipients ) )
            mimeMessage.Cc.AddRange( ParseAddressList( ccRecipients ) );

        if ( !string.IsNullOrWhiteSpace( bccRecipients ) )
            mimeMessage.Bcc.AddRange( ParseAddressList( bccRecipients ) );

        TextPart mPart = isBodyHtml
            ? new( "html" ) { Text = body }
            : new( "plain" ) { Text = body };

        // Attachments must not be null; an empty array produces a single-part body without a
        // multipart wrapper.
        if ( attachments.Length == 0 )
            mimeMessage.Body = mPart;
        else
        {
            Multipart mPartWattch = new( "mixed" ) { mPart };

            // Each attachment stream is wrapped as it stands; MimeKit reads it when the message is
            // written, and because the message is rewritten per attempt, non-seekable streams may
            // not survive a second attempt.
            foreach ( var (fileName, stream) in attachments )
            {
                Multipart x = mPartWattch;

                x.Add(
                    new MimePart
                    {
                        Content = new MimeContent( stream, ContentEncoding.Default ),
                        ContentDisposition = new ContentDisposition( ContentDisposition.Attachment ),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = fileName
                    } );
            }

            mimeMessage.Body = mPartWattch;
        }

        string threadId = null;

        // First a request to get the upload URL
        var headerAssigned =
             await _service.PostRequest( $"/upload/gmail/v1/users/{_dc.SenderEmail}/messages/send?uploadType=multipart" )
                .NoBody()
                .ExecuteGetHeaders(token);

         // The upload session URL comes back only as the x-goog-upload-url response header;
         // without it there is nowhere to PUT the message body, so the send aborts before any
         // retry.
         if ( !headerAssigned.Headers.TryGetValues( "x-goog-upload-url", out var uploadUrls ) )
             throw new Exception( "The file could not be upload. Its upload URL got lost on the way!" );

         // The variable holds the upload URL, not a thread ID; only the first header value is used
         // as the PUT target on every attempt.
         threadId = uploadUrls.FirstOrDefault();

         int loopIndex = 0;
         int maxRetries = 7;
         ApiException lastException = null;

         while ( loopIndex < maxRetries )
         {
             loopIndex++;

             // The MIME message is serialized into a fresh stream on each attempt, so a failed PUT
             // that consumed the previous stream cannot leave the retry with a partial or empty
             // body.
             using ( MemoryStream mimeSingleStream = new() )
             {
                 await mimeMessage.WriteToAsync( mimeSingleStream, token );

                 // Rewinding is required after WriteToAsync; otherwise StreamContent would start
                 // at the end of the stream and upload zero bytes.
                 mimeSingleStream.Position = 0;

                 // The PUT goes straight through _httpClient and bypasses _service, so the
                 // throttle, OAuth handling and fallback retry strategy configured in the
                 // constructor do not apply to this call.
                 using ( var response = await _httpClient.PutAsync( threadId, new StreamContent( mimeSingleStream ), token ) )
                 {
                     if ( response.IsSuccessStatusCode )
                         return;

                     // Only the most recent failure is kept; it is rethrown after the last attempt
                     // so the caller sees the final server error rather than a generic message.
                     lastException = await _service.ExtractError( response );
                 }
             }

             // Backoff grows as 1000 + 2^n * 500 ms: attempt 1 waits 2000 ms, attempt 2 waits 3000
             // ms, attempt 3 waits 5000 ms, attempt 4 would be 9000 ms and is capped.
             var delay = TimeSpan.FromMilliseconds( 1000 + ( Math.Pow( 2, loopIndex ) * 500 ) );

             // From the fourth attempt on every wait is 7 seconds, so seven attempts take about 45
             // seconds of delay in the worst case.
             if ( delay > TimeSpan.FromSeconds( 7 ) )
                 delay = TimeSpan.FromSeconds( 7 );


             // The delay also follows after the seventh failure, just before the exception is
             // thrown; cancellation during any wait surfaces as a cancellation exception, not as
             // lastException.
             await Task.Delay( delay, token );
         }

         // The fallback message is only reachable if no attempt ran, which cannot happen while
         // maxRetries is positive.
         throw lastException ?? new Exception( "Sending a request failed after quite some retrying!" );
    }

    /// <summary>
    /// Tests communication with the mail server
    /// </summary>
    /// <param name="token">Cancellation token</param>
    /// <exception cref="Exception">Error (Could not get own e-mail address)</exception>
    public async Task Test( CancellationToken token )
    {
        GuardAccess();

        string mailAddress = await GetSelfMail( token );

        if ( string.IsNullOrWhiteSpace( mailAddress ) )
            throw new Exception( "Could not get own e-mail address!" );
    }

    /// <summary>
    /// Gets authenticated account e-mail address
    /// </summary>
    /// <param name="token">Cancellation token</param>
    /// <returns>Account e-mail address</returns>
    public async Task<string> GetSelfMail( CancellationToken token )
    {
        // The profile endpoint returns one object; CollectAllNext wraps it, so the first entry
        // holds the address.
        IList<GmUserProfile> results =
            ( await _service
                .GetRequest( $"/v1/users/{_dc.SenderEmail}/profile" )
                .Execute<GmUserProfile>( token ) )
            .CollectAllNext();

        return results.FirstOrDefault()?.EmailAddress;
    }

    /// <summary>
    /// Releases the resources used within GmailDriver
    /// </summary>
    public void Dispose()
    {
        // After disposal the client is null, so any later call that uses it fails.
        _httpClient?.Dispose();
        _httpClient = null;
    }
}
