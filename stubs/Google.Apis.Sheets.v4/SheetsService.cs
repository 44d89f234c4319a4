// Stand-in for the Google.Apis.Sheets.v4 package: see Data.cs.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Sheets.v4
{
    /// <summary>The Sheets v4 REST API (https://sheets.googleapis.com/).</summary>
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer)
            : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource(this);
        }

        public override IList<string> Features => new string[0];

        public override string Name => "sheets";

        /// <summary>The address used when the initializer names none (a test points it at a server of its own).</summary>
        public static string DefaultBaseUri { get; set; } = "https://sheets.googleapis.com/";

        public override string BaseUri => BaseUriOverride ?? DefaultBaseUri;

        public override string BasePath => "";

        public override string BatchUri => "https://sheets.googleapis.com/batch";

        public override string BatchPath => "batch";

        public virtual SpreadsheetsResource Spreadsheets { get; }
    }

    public abstract class SheetsBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected SheetsBaseServiceRequest(IClientService service)
            : base(service)
        {
        }

        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            Add("fields", "query", false);
        }

        protected void Add(string name, string type, bool required)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = required, ParameterType = type });
        }
    }

    public class SpreadsheetsResource
    {
        private readonly IClientService service;

        public SpreadsheetsResource(IClientService service)
        {
            this.service = service;
            Values = new ValuesResource(service);
        }

        public virtual ValuesResource Values { get; }

        public virtual CreateRequest Create(Data.Spreadsheet body) => new CreateRequest(service, body);

        public virtual GetRequest Get(string spreadsheetId) => new GetRequest(service, spreadsheetId);

        public virtual BatchUpdateRequest BatchUpdate(Data.BatchUpdateSpreadsheetRequest body, string spreadsheetId) => new BatchUpdateRequest(service, body, spreadsheetId);

        public class CreateRequest : SheetsBaseServiceRequest<Data.Spreadsheet>
        {
            private readonly Data.Spreadsheet body;

            public CreateRequest(IClientService service, Data.Spreadsheet body)
                : base(service)
            {
                this.body = body;
                InitParameters();
            }

            public override string MethodName => "create";
            public override string HttpMethod => "POST";
            public override string RestPath => "v4/spreadsheets";

            protected override object GetBody() => body;
        }

        public class GetRequest : SheetsBaseServiceRequest<Data.Spreadsheet>
        {
            public GetRequest(IClientService service, string spreadsheetId)
                : base(service)
            {
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            [RequestParameter("includeGridData", RequestParameterType.Query)]
            public virtual bool? IncludeGridData { get; set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                Add("spreadsheetId", "path", true);
                Add("includeGridData", "query", false);
            }
        }

        public class BatchUpdateRequest : SheetsBaseServiceRequest<Data.BatchUpdateSpreadsheetResponse>
        {
            private readonly Data.BatchUpdateSpreadsheetRequest body;

            public BatchUpdateRequest(IClientService service, Data.BatchUpdateSpreadsheetRequest body, string spreadsheetId)
                : base(service)
            {
                this.body = body;
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            public override string MethodName => "batchUpdate";
            public override string HttpMethod => "POST";
            public override string RestPath => "v4/spreadsheets/{spreadsheetId}:batchUpdate";

            protected override object GetBody() => body;

            protected override void InitParameters()
            {
                base.InitParameters();
                Add("spreadsheetId", "path", true);
            }
        }

        public class ValuesResource
        {
            private readonly IClientService service;

            public ValuesResource(IClientService service)
            {
                this.service = service;
            }

            public virtual GetRequest Get(string spreadsheetId, string range) => new GetRequest(service, spreadsheetId, range);

            public class GetRequest : SheetsBaseServiceRequest<Data.ValueRange>
            {
                public GetRequest(IClientService service, string spreadsheetId, string range)
                    : base(service)
                {
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                    InitParameters();
                }

                [RequestParameter("spreadsheetId", RequestParameterType.Path)]
                public virtual string SpreadsheetId { get; private set; }

                [RequestParameter("range", RequestParameterType.Path)]
                public virtual string Range { get; private set; }

                public enum ValueRenderOptionEnum
                {
                    [StringValue("FORMATTED_VALUE")] FORMATTEDVALUE,
                    [StringValue("UNFORMATTED_VALUE")] UNFORMATTEDVALUE,
                    [StringValue("FORMULA")] FORMULA
                }

                [RequestParameter("valueRenderOption", RequestParameterType.Query)]
                public virtual ValueRenderOptionEnum? ValueRenderOption { get; set; }

                public override string MethodName => "get";
                public override string HttpMethod => "GET";
                public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    Add("spreadsheetId", "path", true);
                    Add("range", "path", true);
                    Add("valueRenderOption", "query", false);
                }
            }
        }
    }
}
