// Stand-in for the SharePoint client object model (CSOM, not served by NuGet): the types and members the
// SharePoint drivers call. It holds objects and their loaded values, but it does not speak the client.svc
// protocol: sending a query (ExecuteQuery) fails with NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode
    {
        Default,
        FormsAuthentication,
        Anonymous
    }

    [Flags]
    public enum MoveOperations
    {
        None = 0,
        Overwrite = 1,
        AllowBrokenThickets = 8,
        BypassApprovePermission = 64
    }

    public enum ViewScope
    {
        DefaultValue,
        Recursive,
        RecursiveAll,
        FilesOnly
    }

    /// <summary>An error the SharePoint server reported for a query.</summary>
    public class ServerException : Exception
    {
        public ServerException(string message, string serverErrorTypeName, int serverErrorCode)
            : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
            ServerErrorCode = serverErrorCode;
        }

        public string ServerErrorTypeName { get; }

        public int ServerErrorCode { get; }

        public string ServerErrorValue { get; set; }

        public string ServerStackTrace { get; set; }
    }

    public class WebRequestExecutor
    {
        public WebRequestExecutor(HttpWebRequest webRequest)
        {
            WebRequest = webRequest;
        }

        public HttpWebRequest WebRequest { get; }

        public WebHeaderCollection RequestHeaders => WebRequest?.Headers;
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor executor)
        {
            WebRequestExecutor = executor;
        }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    /// <summary>SharePoint Online user credentials (a user name and its password).</summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly NetworkCredential credential;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }
            credential = new NetworkCredential(username, password ?? throw new ArgumentNullException(nameof(password)));
            UserName = username;
        }

        public string UserName { get; }

        public NetworkCredential GetCredential(Uri uri, string authType) => credential;
    }

    /// <summary>The base of the client objects: the context they belong to and which properties were loaded.</summary>
    public abstract class ClientObject
    {
        private readonly HashSet<string> available = new HashSet<string>(StringComparer.Ordinal);

        protected ClientObject(ClientRuntimeContext context)
        {
            Context = context;
        }

        public ClientRuntimeContext Context { get; }

        public bool IsPropertyAvailable(string propertyName) => available.Contains(propertyName);

        internal void MarkRequested(string propertyName) => available.Add(propertyName);
    }

    public abstract class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
        where T : ClientObject
    {
        protected readonly List<T> Items = new List<T>();

        protected ClientObjectCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        public int Count => Items.Count;

        public T this[int index] => Items[index];

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ClientObjectQueryableExtension
    {
        /// <summary>Names the properties a query loads; here the elements are returned as they are.</summary>
        public static IEnumerable<T> Include<T>(this IEnumerable<T> source, params Expression<Func<T, object>>[] retrievals)
            where T : ClientObject
        {
            return source;
        }
    }

    /// <summary>Collects the objects and properties to load and sends them as one query.</summary>
    public class ClientRuntimeContext : IDisposable
    {
        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl ?? throw new ArgumentNullException(nameof(webFullUrl));
        }

        public string Url { get; }

        public ICredentials Credentials { get; set; }

        public ClientAuthenticationMode AuthenticationMode { get; set; }

        public int RequestTimeout { get; set; } = 180000;

        public Version ServerVersion { get; protected set; }

        public Version ServerLibraryVersion { get; protected set; }

        public Version ServerSchemaVersion { get; protected set; }

        public Version RequestSchemaVersion { get; set; } = new Version(15, 0, 0, 0);

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
            where T : ClientObject
        {
            if (clientObject == null)
            {
                throw new ArgumentNullException(nameof(clientObject));
            }
            foreach (var retrieval in retrievals)
            {
                if (retrieval.Body is MemberExpression member || (retrieval.Body is UnaryExpression unary && (member = unary.Operand as MemberExpression) != null))
                {
                    clientObject.MarkRequested(member.Member.Name);
                }
            }
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects)
            where T : ClientObject
        {
            return clientObjects ?? throw new ArgumentNullException(nameof(clientObjects));
        }

        /// <summary>Sending a query needs the SharePoint client runtime, which this stand-in does not have.</summary>
        public virtual void ExecuteQuery()
        {
            throw new NotSupportedException("The SharePoint client object model cannot send queries in this build.");
        }

        public virtual Task ExecuteQueryAsync()
        {
            return Task.FromException(new NotSupportedException("The SharePoint client object model cannot send queries in this build."));
        }

        protected virtual void OnExecutingWebRequest(WebRequestEventArgs args)
        {
            ExecutingWebRequest?.Invoke(this, args);
        }

        public virtual void Dispose()
        {
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl)
            : base(webFullUrl)
        {
            Web = new Web(this);
            Site = new Site(this);
        }

        public ClientContext(Uri webFullUrl)
            : this(webFullUrl?.AbsoluteUri)
        {
        }

        public Web Web { get; }

        public Site Site { get; }
    }

    public class Site : ClientObject
    {
        public Site(ClientRuntimeContext context)
            : base(context)
        {
        }

        public string Url { get; set; }

        public uint MaxItemsPerThrottledOperation { get; set; }
    }

    public class Web : ClientObject
    {
        public Web(ClientRuntimeContext context)
            : base(context)
        {
            Lists = new ListCollection(context);
            RootFolder = new Folder(context);
        }

        public string Title { get; set; }

        public string Url { get; set; }

        public string ServerRelativeUrl { get; set; }

        public Folder RootFolder { get; }

        public ListCollection Lists { get; }

        public bool TenantTagPolicyEnabled { get; set; }
    }

    public class List : ClientObject
    {
        public List(ClientRuntimeContext context)
            : base(context)
        {
            Fields = new FieldCollection(context);
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public FieldCollection Fields { get; }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        public ListCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        public List GetById(Guid id) => Items.FirstOrDefault(l => l.Id == id) ?? Add(new List(Context) { Id = id });

        public List GetByTitle(string title) => Items.FirstOrDefault(l => l.Title == title) ?? Add(new List(Context) { Title = title });

        private List Add(List list)
        {
            Items.Add(list);
            return list;
        }
    }

    public class Field : ClientObject
    {
        public Field(ClientRuntimeContext context)
            : base(context)
        {
        }

        public string InternalName { get; set; }

        public string Title { get; set; }

        public bool Hidden { get; set; }

        public string TypeAsString { get; set; }
    }

    public class FieldLookup : Field
    {
        public FieldLookup(ClientRuntimeContext context)
            : base(context)
        {
        }

        /// <summary>The id of the list the lookup points to.</summary>
        public string LookupList { get; set; }

        /// <summary>The internal name of the field of that list the lookup shows.</summary>
        public string LookupField { get; set; }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        public FieldCollection(ClientRuntimeContext context)
            : base(context)
        {
        }
    }

    public class FieldLookupValue
    {
        public int LookupId { get; set; }

        public string LookupValue { get; set; }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }

        public string Description { get; set; }
    }

    public class FieldStringValues : ClientObject
    {
        public FieldStringValues(ClientRuntimeContext context)
            : base(context)
        {
        }

        public Dictionary<string, string> FieldValues { get; } = new Dictionary<string, string>();

        public string this[string fieldName] => FieldValues.TryGetValue(fieldName, out var value) ? value : null;
    }

    public class ListItem : ClientObject
    {
        public ListItem(ClientRuntimeContext context)
            : base(context)
        {
            FieldValuesAsText = new FieldStringValues(context);
        }

        public int Id { get; set; }

        public Dictionary<string, object> FieldValues { get; } = new Dictionary<string, object>();

        public FieldStringValues FieldValuesAsText { get; }

        public object this[string fieldName]
        {
            get => FieldValues.TryGetValue(fieldName, out var value) ? value : null;
            set => FieldValues[fieldName] = value;
        }

        /// <summary>Queues the changed field values; they are sent with the next query.</summary>
        public void Update()
        {
        }
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        public ListItemCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        /// <summary>Where the next page starts; null after the last page.</summary>
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    public class File : ClientObject
    {
        public File(ClientRuntimeContext context)
            : base(context)
        {
        }

        public string Name { get; set; }

        public string ServerRelativeUrl { get; set; }

        /// <summary>Queues a move of the file; it happens with the next query.</summary>
        public void MoveTo(string newUrl, MoveOperations flags)
        {
            if (string.IsNullOrEmpty(newUrl))
            {
                throw new ArgumentNullException(nameof(newUrl));
            }
        }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        public FileCollection(ClientRuntimeContext context)
            : base(context)
        {
        }
    }

    public class Folder : ClientObject
    {
        private FileCollection files;
        private FolderCollection folders;

        public Folder(ClientRuntimeContext context)
            : base(context)
        {
        }

        public string Name { get; set; }

        public string ServerRelativeUrl { get; set; }

        public FileCollection Files => files ??= new FileCollection(Context);

        public FolderCollection Folders => folders ??= new FolderCollection(Context, this);
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        private readonly Folder parent;

        public FolderCollection(ClientRuntimeContext context, Folder parent)
            : base(context)
        {
            this.parent = parent;
        }

        /// <summary>Queues the creation of a sub-folder; it happens with the next query.</summary>
        public Folder Add(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }
            var folder = new Folder(Context)
            {
                Name = url,
                ServerRelativeUrl = (parent?.ServerRelativeUrl ?? string.Empty).TrimEnd('/') + "/" + url
            };
            Items.Add(folder);
            return folder;
        }
    }
}
