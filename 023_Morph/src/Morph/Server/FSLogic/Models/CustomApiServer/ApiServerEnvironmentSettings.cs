using System;
using System.Globalization;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The stored settings of a space's API server environment: its base URL path, the folder of
    /// its endpoint files, error handling, request samples, endpoint editing, authentication and
    /// proxy options. Saved as an XML document with a document version and a last-change time.
    /// </summary>
    [Serializable]
    public sealed class ApiServerEnvironmentSettings : IHasDocumentVersion
    {
        /// <summary>Denotes the xml version of this item; set by App.Connectors.ApiServerEnvironmentInit.</summary>
        internal static int version;

        internal static int initState;

        /// <summary>Reading SettingsInitFlag runs the init type, which fills version and initState.</summary>
        static ApiServerEnvironmentSettings()
        {
            _ = App.Connectors.ApiServerEnvironmentInit.SettingsInitFlag;
        }

        internal readonly DocumentVersion documentVersion;
        internal readonly ApiEnvironmentDocumentInfoEditor documentInfo;

        public ApiServerEnvironmentSettings(
            string baseUrlPath,
            string environmentFilesPath,
            CustomApiErrorHandlingOptions errorHandlingOptions,
            RequestSamples requestSamples,
            EndpointEditing endpointEditing,
            AuthenticationMode authenticationMode,
            DocumentVersion documentVersion,
            ApiEnvironmentDocumentInfoEditor documentInfo,
            ApiProxyOptions proxyOptions)
        {
            this.BaseUrlPath = baseUrlPath;
            this.EnvironmentBasePath = environmentFilesPath;
            this.ErrorHandlingOptions = errorHandlingOptions;
            this.RequestSamples = requestSamples;
            this.EndpointEditing = endpointEditing;
            this.AuthenticationMode = authenticationMode;
            this.documentVersion = documentVersion;
            this.documentInfo = documentInfo;
            this.ProxyOptions = proxyOptions;
        }

        public string BaseUrlPath { get; }

        /// <summary>The folder of the environment's endpoint files.</summary>
        public string EnvironmentBasePath { get; }

        public CustomApiErrorHandlingOptions ErrorHandlingOptions { get; }

        public RequestSamples RequestSamples { get; }

        public EndpointEditing EndpointEditing { get; }

        public AuthenticationMode AuthenticationMode { get; }

        public ApiProxyOptions ProxyOptions { get; }

        public DocumentVersion DocumentVersion => documentVersion;

        public ApiEnvironmentDocumentInfoEditor DocumentInfo => documentInfo;

        /// <summary>A request body longer than this is cut to this many characters in a request sample.</summary>
        public int MaxRequestBodySampleChars => 1000;

        DocumentVersion IHasDocumentVersion.DocumentVersion => documentVersion;

        internal XElement ToXml(string name)
        {
            var authentication = new XElement("Authentication", new XElement("Mode", AuthenticationModeName(AuthenticationMode)));
            if (AuthenticationMode is AuthenticationMode.APIKeys apiKeys)
            {
                switch (apiKeys.location)
                {
                    case APIKeyLocation.RequestHeader header:
                        authentication.Add(new XElement("ApiKeyLocation", "RequestHeader"), new XElement("ApiKeyPropertyName", header.headerName));
                        break;
                    case APIKeyLocation.UrlParameter query:
                        authentication.Add(new XElement("ApiKeyLocation", "UrlParameter"), new XElement("ApiKeyPropertyName", query.name));
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            return new XElement(name,
                new XAttribute("Version", version),
                new XAttribute("LastModified", documentInfo.lastModifyDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("DocumentVersion", documentVersion.AsString()),
                new XElement("BaseUrlPath", BaseUrlPath),
                new XElement("EnvironmentFilesPath", EnvironmentBasePath),
                new XElement("ErrorHandling",
                    new XElement("IncludeWorkflowErrors", ErrorHandlingOptions.IncludeWorkflowErrors),
                    new XElement("IncludeConfigurationErrors", ErrorHandlingOptions.IncludeConfigurationErrors),
                    new XElement("Format", ErrorHandlingOptions.Format.ToString())),
                new XElement("RequestSamples", RequestSamples.ToString()),
                new XElement("EndpointEditing", EndpointEditing.ToString()),
                authentication,
                new XElement("Proxy", new XElement("HeadersHandling", ProxyOptions.HeadersHandling.ToString())));
        }

        internal static ApiServerEnvironmentSettings NewFromXml(XElement data)
        {
            // Any other stored Version fails the read instead of guessing at another layout.
            var ver = Convert.ToInt32((string)data.Attribute("Version"), CultureInfo.InvariantCulture);
            if (ver != version) throw new Exception("Wrong API server environment xml version");
            var lastModifiedText = (string)data.Attribute("LastModified");
            var lastModified = lastModifiedText != null
                ? DateTime.Parse(lastModifiedText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : DateTime.MinValue;
            var documentVersionText = (string)data.Attribute("DocumentVersion");
            var documentVersion = documentVersionText != null ? DocumentVersion.FromString(documentVersionText) : DocumentVersion.GenerateNew();

            var errorHandling = Required(data, "ErrorHandling");
            var errorHandlingOptions = new CustomApiErrorHandlingOptions(
                (bool)Required(errorHandling, "IncludeWorkflowErrors"),
                (bool)Required(errorHandling, "IncludeConfigurationErrors"),
                Required(errorHandling, "Format").Value switch
                {
                    "Json" => ErrorResponseFormat.Json,
                    "XML" => ErrorResponseFormat.XML,
                    var other => throw new FormatException("Unknown error response format " + other),
                });
            var requestSamples = Required(data, "RequestSamples").Value switch
            {
                "None" => RequestSamples.None,
                "OnlyFailed" => RequestSamples.OnlyFailed,
                "Both" => RequestSamples.Both,
                var other => throw new FormatException("Unknown request samples mode " + other),
            };
            var endpointEditing = Required(data, "EndpointEditing").Value switch
            {
                "Enabled" => EndpointEditing.Enabled,
                "Disabled" => EndpointEditing.Disabled,
                var other => throw new FormatException("Unknown endpoint editing mode " + other),
            };
            var authentication = Required(data, "Authentication");
            var authenticationMode = Required(authentication, "Mode").Value switch
            {
                "None" => AuthenticationMode.None,
                "HttpBasic" => AuthenticationMode.HttpBasic,
                "WindowsIdentity" => AuthenticationMode.WindowsIdentity,
                "APIKeys" => AuthenticationMode.NewAPIKeys(Required(authentication, "ApiKeyLocation").Value switch
                {
                    "RequestHeader" => APIKeyLocation.NewRequestHeader(Required(authentication, "ApiKeyPropertyName").Value),
                    "UrlParameter" => APIKeyLocation.NewUrlParameter(Required(authentication, "ApiKeyPropertyName").Value),
                    var other => throw new FormatException("Unknown API key location " + other),
                }),
                var other => throw new FormatException("Unknown authentication mode " + other),
            };
            var headersHandling = Required(Required(data, "Proxy"), "HeadersHandling").Value switch
            {
                "Auto" => ProxyHeadersHandling.Auto,
                "Off" => ProxyHeadersHandling.Off,
                var other => throw new FormatException("Unknown proxy headers handling " + other),
            };

            return new ApiServerEnvironmentSettings(
                Required(data, "BaseUrlPath").Value,
                Required(data, "EnvironmentFilesPath").Value,
                errorHandlingOptions,
                requestSamples,
                endpointEditing,
                authenticationMode,
                documentVersion,
                new ApiEnvironmentDocumentInfoEditor(lastModified),
                new ApiProxyOptions(headersHandling));
        }

        public XDocument ToDocument()
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null), ToXml("ApiServerEnvironment"));
        }

        /// <summary>Reads whatever the root element is, without checking its name.</summary>
        public static ApiServerEnvironmentSettings FromDocument(XDocument doc)
        {
            return NewFromXml(doc.Root!);
        }

        private static XElement Required(XElement parent, string name) =>
            parent.Element(name) ?? throw new FormatException("Missing element " + name + " in " + parent.Name);

        private static string AuthenticationModeName(AuthenticationMode mode) =>
            mode.IsNone ? "None"
            : mode.IsHttpBasic ? "HttpBasic"
            : mode.IsWindowsIdentity ? "WindowsIdentity"
            : mode.IsAPIKeys ? "APIKeys"
            : throw new NotSupportedException();
    }
}
