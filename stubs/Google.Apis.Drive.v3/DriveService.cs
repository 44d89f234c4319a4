// Stand-in for the Google.Apis.Drive.v3 package: see Data.cs.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Discovery;
using Google.Apis.Download;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;

namespace Google.Apis.Drive.v3
{
    /// <summary>The Drive v3 REST API (https://www.googleapis.com/drive/v3/).</summary>
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer)
            : base(initializer)
        {
            Files = new FilesResource(this);
            Drives = new DrivesResource(this);
            Revisions = new RevisionsResource(this);
            About = new AboutResource(this);
        }

        public override IList<string> Features => new string[0];

        public override string Name => "drive";

        /// <summary>The address used when the initializer names none (a test points it at a server of its own).</summary>
        public static string DefaultBaseUri { get; set; } = "https://www.googleapis.com/drive/v3/";

        public override string BaseUri => BaseUriOverride ?? DefaultBaseUri;

        public override string BasePath => "drive/v3/";

        public override string BatchUri => "https://www.googleapis.com/batch/drive/v3";

        public override string BatchPath => "batch/drive/v3";

        public virtual FilesResource Files { get; }

        public virtual DrivesResource Drives { get; }

        public virtual RevisionsResource Revisions { get; }

        public virtual AboutResource About { get; }
    }

    /// <summary>The common parameters of Drive requests.</summary>
    public abstract class DriveBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected DriveBaseServiceRequest(IClientService service)
            : base(service)
        {
        }

        /// <summary>The fields of the answer to return (a partial response).</summary>
        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            AddQuery("fields");
        }

        protected void AddQuery(string name)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
        }

        protected void AddPath(string name)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = true, ParameterType = "path" });
        }
    }

    public class AboutResource
    {
        private readonly IClientService service;

        public AboutResource(IClientService service)
        {
            this.service = service;
        }

        public virtual GetRequest Get() => new GetRequest(service);

        public class GetRequest : DriveBaseServiceRequest<Data.About>
        {
            public GetRequest(IClientService service)
                : base(service)
            {
                InitParameters();
            }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "about";
        }
    }

    public class DrivesResource
    {
        private readonly IClientService service;

        public DrivesResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListRequest List() => new ListRequest(service);

        public class ListRequest : DriveBaseServiceRequest<Data.DriveList>
        {
            public ListRequest(IClientService service)
                : base(service)
            {
                InitParameters();
            }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "drives";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddQuery("pageSize");
                AddQuery("pageToken");
                AddQuery("q");
            }
        }
    }

    public class RevisionsResource
    {
        private readonly IClientService service;

        public RevisionsResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListRequest List(string fileId) => new ListRequest(service, fileId);

        public virtual GetRequest Get(string fileId, string revisionId) => new GetRequest(service, fileId, revisionId);

        public class ListRequest : DriveBaseServiceRequest<Data.RevisionList>
        {
            public ListRequest(IClientService service, string fileId)
                : base(service)
            {
                FileId = fileId;
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)]
            public virtual string FileId { get; private set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "files/{fileId}/revisions";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("fileId");
                AddQuery("pageToken");
            }
        }

        public class GetRequest : DriveBaseServiceRequest<Data.Revision>
        {
            public GetRequest(IClientService service, string fileId, string revisionId)
                : base(service)
            {
                FileId = fileId;
                RevisionId = revisionId;
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)]
            public virtual string FileId { get; private set; }

            [RequestParameter("revisionId", RequestParameterType.Path)]
            public virtual string RevisionId { get; private set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "files/{fileId}/revisions/{revisionId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("fileId");
                AddPath("revisionId");
            }
        }
    }

    public class FilesResource
    {
        private readonly IClientService service;

        public FilesResource(IClientService service)
        {
            this.service = service;
        }

        public virtual GetRequest Get(string fileId) => new GetRequest(service, fileId);

        public virtual ListRequest List() => new ListRequest(service);

        public virtual CreateRequest Create(Data.File body) => new CreateRequest(service, body);

        /// <summary>A file created with its content, sent as a resumable upload.</summary>
        public virtual CreateMediaUpload Create(Data.File body, Stream stream, string contentType) => new CreateMediaUpload(service, body, stream, contentType);

        public virtual UpdateRequest Update(Data.File body, string fileId) => new UpdateRequest(service, body, fileId);

        public virtual DeleteRequest Delete(string fileId) => new DeleteRequest(service, fileId);

        public virtual CopyRequest Copy(Data.File body, string fileId) => new CopyRequest(service, body, fileId);

        public class GetRequest : DriveBaseServiceRequest<Data.File>
        {
            public GetRequest(IClientService service, string fileId)
                : base(service)
            {
                FileId = fileId;
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)]
            public virtual string FileId { get; private set; }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "files/{fileId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("fileId");
                AddQuery("supportsAllDrives");
            }

            /// <summary>Downloads the file's content into the stream (the media downloader asks with alt=media).</summary>
            public virtual Task<IDownloadProgress> DownloadAsync(Stream stream) => DownloadAsync(stream, CancellationToken.None);

            public virtual Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken) =>
                new MediaDownloader(Service).DownloadAsync(GenerateRequestUri(), stream, cancellationToken);
        }

        public class ListRequest : DriveBaseServiceRequest<Data.FileList>
        {
            public ListRequest(IClientService service)
                : base(service)
            {
                InitParameters();
            }

            [RequestParameter("corpora", RequestParameterType.Query)]
            public virtual string Corpora { get; set; }

            [RequestParameter("driveId", RequestParameterType.Query)]
            public virtual string DriveId { get; set; }

            [RequestParameter("includeItemsFromAllDrives", RequestParameterType.Query)]
            public virtual bool? IncludeItemsFromAllDrives { get; set; }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }

            [RequestParameter("orderBy", RequestParameterType.Query)]
            public virtual string OrderBy { get; set; }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            [RequestParameter("spaces", RequestParameterType.Query)]
            public virtual string Spaces { get; set; }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "files";

            protected override void InitParameters()
            {
                base.InitParameters();
                foreach (var name in new[] { "corpora", "driveId", "includeItemsFromAllDrives", "supportsAllDrives", "orderBy", "pageSize", "pageToken", "q", "spaces" })
                {
                    AddQuery(name);
                }
            }
        }

        public class CreateRequest : DriveBaseServiceRequest<Data.File>
        {
            private readonly Data.File body;

            public CreateRequest(IClientService service, Data.File body)
                : base(service)
            {
                this.body = body;
                InitParameters();
            }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }

            public override string MethodName => "create";
            public override string HttpMethod => "POST";
            public override string RestPath => "files";

            protected override object GetBody() => body;

            protected override void InitParameters()
            {
                base.InitParameters();
                AddQuery("supportsAllDrives");
            }
        }

        /// <summary>Creates a file with content through a resumable upload; ResponseBody is the created file.</summary>
        public class CreateMediaUpload : ResumableUpload<Data.File, Data.File>
        {
            public CreateMediaUpload(IClientService service, Data.File body, Stream stream, string contentType)
                : base(service, "/upload/drive/v3/files", "POST", stream, contentType)
            {
                Body = body;
            }

            [RequestParameter("fields", RequestParameterType.Query)]
            public virtual string Fields { get; set; }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }
        }

        public class UpdateRequest : DriveBaseServiceRequest<Data.File>
        {
            private readonly Data.File body;

            public UpdateRequest(IClientService service, Data.File body, string fileId)
                : base(service)
            {
                this.body = body;
                FileId = fileId;
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)]
            public virtual string FileId { get; private set; }

            [RequestParameter("addParents", RequestParameterType.Query)]
            public virtual string AddParents { get; set; }

            [RequestParameter("removeParents", RequestParameterType.Query)]
            public virtual string RemoveParents { get; set; }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }

            public override string MethodName => "update";
            public override string HttpMethod => "PATCH";
            public override string RestPath => "files/{fileId}";

            protected override object GetBody() => body;

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("fileId");
                AddQuery("addParents");
                AddQuery("removeParents");
                AddQuery("supportsAllDrives");
            }
        }

        public class DeleteRequest : DriveBaseServiceRequest<string>
        {
            public DeleteRequest(IClientService service, string fileId)
                : base(service)
            {
                FileId = fileId;
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)]
            public virtual string FileId { get; private set; }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }

            public override string MethodName => "delete";
            public override string HttpMethod => "DELETE";
            public override string RestPath => "files/{fileId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("fileId");
                AddQuery("supportsAllDrives");
            }
        }

        public class CopyRequest : DriveBaseServiceRequest<Data.File>
        {
            private readonly Data.File body;

            public CopyRequest(IClientService service, Data.File body, string fileId)
                : base(service)
            {
                this.body = body;
                FileId = fileId;
                InitParameters();
            }

            [RequestParameter("fileId", RequestParameterType.Path)]
            public virtual string FileId { get; private set; }

            [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
            public virtual bool? SupportsAllDrives { get; set; }

            public override string MethodName => "copy";
            public override string HttpMethod => "POST";
            public override string RestPath => "files/{fileId}/copy";

            protected override object GetBody() => body;

            protected override void InitParameters()
            {
                base.InitParameters();
                AddPath("fileId");
                AddQuery("supportsAllDrives");
            }
        }
    }
}
