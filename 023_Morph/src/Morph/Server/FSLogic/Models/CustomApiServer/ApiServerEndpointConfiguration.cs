using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Helpers;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// When an endpoint or OData endpoint document was last changed.
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointDocumentInfoEditor
    {
        public ApiEndpointDocumentInfoEditor(DateTime lastModified)
        {
            this.lastModified = lastModified;
        }

        internal DateTime lastModified;

        public DateTime LastModified => this.lastModified;
    }

    /// <summary>
    /// What an endpoint runs: its HTTP methods and the project (a path relative to the API
    /// environment folder).
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointHandlerConfiguration
    {
        public ApiEndpointHandlerConfiguration(HttpActionMethodBindingConfiguration[] methods, FSharpOption<string> projectPath)
        {
            this.Methods = methods ?? Array.Empty<HttpActionMethodBindingConfiguration>();
            this.ProjectPath = projectPath;
        }

        public HttpActionMethodBindingConfiguration[] Methods { get; }

        public FSharpOption<string> ProjectPath { get; }
    }

    /// <summary>
    /// A custom API endpoint as its .endpoint file holds it. The file is written and read the way
    /// the OData endpoint files are (ODataEndpointConfiguration): a root element with Version,
    /// LastModified and DocumentVersion attributes, then State, Definition (EndpointId, UrlPath;
    /// the endpoint name is the file name, passed in from outside) and Handler (ProjectPath, and
    /// Methods with one Method element per HTTP method binding).
    /// </summary>
    [Serializable]
    public sealed class ApiServerEndpointConfiguration : IHasDocumentVersion
    {
        /// <summary>
        /// The layout version of the file: 1, as App.Connectors.ApiServerEndpointConfigInit sets it (nothing runs that initializer).
        /// </summary>
        internal static int version = 1;

        internal static int initState;

        public ApiServerEndpointConfiguration(
            ApiServerEndpointDefinition definition,
            CustomApiEndpointToggle zswitch,
            ApiEndpointHandlerConfiguration handler,
            DocumentVersion documentVersion,
            ApiEndpointDocumentInfoEditor editorInfo)
        {
            this.Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.Switch = zswitch ?? throw new ArgumentNullException(nameof(zswitch));
            this.Handler = handler ?? throw new ArgumentNullException(nameof(handler));
            this.DocumentVersion = documentVersion ?? throw new ArgumentNullException(nameof(documentVersion));
            this.EditorInfo = editorInfo ?? throw new ArgumentNullException(nameof(editorInfo));
        }

        public ApiServerEndpointDefinition Definition { get; }

        public CustomApiEndpointToggle Switch { get; }

        public ApiEndpointHandlerConfiguration Handler { get; }

        public DocumentVersion DocumentVersion { get; }

        public ApiEndpointDocumentInfoEditor EditorInfo { get; }

        internal XElement ToXml(string name)
        {
            var handler = new XElement("Handler");
            if (this.Handler.ProjectPath != null)
            {
                handler.Add(new XElement("ProjectPath", this.Handler.ProjectPath.Value));
            }

            handler.Add(new XElement("Methods", this.Handler.Methods.Select(x => x.ToXml("Method"))));

            return new XElement(name,
                new XAttribute("Version", version),
                new XAttribute("LastModified", DateTimeUtil.ToISO8601Date(this.EditorInfo.lastModified)),
                new XAttribute("DocumentVersion", this.DocumentVersion.AsString()),
                new XElement("State", this.Switch.ToString()),
                new XElement("Definition",
                    new XElement("EndpointId", this.Definition.EndpointId.AsString()),
                    new XElement("UrlPath", this.Definition.UrlPath)),
                handler);
        }

        internal static ApiServerEndpointConfiguration NewFromXml(string endpointName, XElement data)
        {
            var ver = Convert.ToInt32(Helper.xattr(data, "Version"));
            if (ver != version) throw new Exception("Wrong API endpoint xml version");
            var lastModifiedOpt = Helper.xattropt(data, "LastModified");
            var lastModified = lastModifiedOpt != null ? DateTimeUtil.ParseISO8601Date(lastModifiedOpt.Value) : DateTime.MinValue;
            var documentVersionOpt = Helper.xattropt(data, "DocumentVersion");
            var documentVersion = documentVersionOpt != null
                ? DocumentVersion.FromString(documentVersionOpt.Value)
                : DocumentVersion.GenerateNew();
            var zswitch = CustomApiEndpointToggle.FromString(Helper.xstr(data, "State"));
            var definitionElement = data.Element("Definition") ?? throw new Exception("API endpoint xml has no Definition");
            var definition = new ApiServerEndpointDefinition(
                ApiEndpointId.FromString(Helper.xstr(definitionElement, "EndpointId")),
                endpointName,
                Helper.xstr(definitionElement, "UrlPath"));
            var handlerElement = data.Element("Handler");
            var projectPath = handlerElement == null ? FSharpOption<string>.None : Helper.xstropt(handlerElement, "ProjectPath");
            var methods = handlerElement == null
                ? Array.Empty<HttpActionMethodBindingConfiguration>()
                : Helper.xlistx(handlerElement, "Methods", "Method").Select(HttpActionMethodBindingConfiguration.NewFromXml).ToArray();
            return new ApiServerEndpointConfiguration(definition, zswitch,
                new ApiEndpointHandlerConfiguration(methods, projectPath ?? FSharpOption<string>.None),
                documentVersion, new ApiEndpointDocumentInfoEditor(lastModified));
        }

        public XDocument ToDocument() =>
            new XDocument(new XDeclaration("1.0", "utf-8", null), this.ToXml("ApiEndpoint"));

        public static ApiServerEndpointConfiguration FromDocument(XDocument doc, string endpointName) =>
            NewFromXml(endpointName, doc.Root ?? throw new Exception("API endpoint xml has no root"));
    }
}
