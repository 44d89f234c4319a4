using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// One workflow parameter of an endpoint method and the request part it is bound to. Stored as
    /// an element with a ParameterName attribute and a BindingSource child whose Type attribute
    /// names the case and whose Value attribute holds its text (query parameter, header name or
    /// custom value); a Type this version does not know is kept as an unknown source.
    /// </summary>
    [Serializable]
    public sealed class ParameterBinding : IEquatable<ParameterBinding>
    {
        public ParameterBinding(string parameterName, ParameterBindingSource bindingSource)
        {
            this.ParameterName = parameterName;
            this.BindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));
        }

        public string ParameterName { get; }

        public ParameterBindingSource BindingSource { get; }

        public XElement ToXml(string elementName)
        {
            var source = this.BindingSource switch
            {
                ParameterBindingSource.UnknownSource u => new XElement(u.content),
                ParameterBindingSource.UrlQueryParameter q => SourceElement("UrlQueryParameter", q.queryParameterName),
                ParameterBindingSource.RequestHeader h => SourceElement("RequestHeader", h.headerName),
                ParameterBindingSource.CustomValue c => SourceElement("CustomValue", c.value),
                var s when s.IsUrlPathSegmentParameter => SourceElement("UrlPathSegmentParameter", null),
                var s when s.IsRequestBody => SourceElement("RequestBody", null),
                var s when s.IsRequestIp => SourceElement("RequestIp", null),
                var s when s.IsRequestUrl => SourceElement("RequestUrl", null),
                var s when s.IsRequestHttpMethod => SourceElement("RequestHttpMethod", null),
                var s when s.IsCredentialIdentity => SourceElement("CredentialIdentity", null),
                _ => throw new NotSupportedException()
            };

            return new XElement(elementName, new XAttribute("ParameterName", this.ParameterName ?? string.Empty), source);
        }

        public static ParameterBinding NewFromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            var source = element.Element("BindingSource") ?? throw new FormatException("ParameterBinding has no BindingSource");
            var value = (string)source.Attribute("Value");
            var bindingSource = (string)source.Attribute("Type") switch
            {
                "UrlPathSegmentParameter" => ParameterBindingSource.UrlPathSegmentParameter,
                "UrlQueryParameter" => ParameterBindingSource.NewUrlQueryParameter(value),
                "RequestHeader" => ParameterBindingSource.NewRequestHeader(value),
                "RequestBody" => ParameterBindingSource.RequestBody,
                "RequestIp" => ParameterBindingSource.RequestIp,
                "RequestUrl" => ParameterBindingSource.RequestUrl,
                "RequestHttpMethod" => ParameterBindingSource.RequestHttpMethod,
                "CustomValue" => ParameterBindingSource.NewCustomValue(value),
                "CredentialIdentity" => ParameterBindingSource.CredentialIdentity,
                _ => ParameterBindingSource.NewUnknownSource(new XElement(source))
            };

            return new ParameterBinding((string)element.Attribute("ParameterName"), bindingSource);
        }

        private static XElement SourceElement(string type, string value) =>
            value == null
                ? new XElement("BindingSource", new XAttribute("Type", type))
                : new XElement("BindingSource", new XAttribute("Type", type), new XAttribute("Value", value));

        public bool Equals(ParameterBinding other) =>
            other is not null && string.Equals(this.ParameterName, other.ParameterName, StringComparison.Ordinal)
            && this.BindingSource.Equals(other.BindingSource);

        public override bool Equals(object obj) => this.Equals(obj as ParameterBinding);

        public override int GetHashCode() => HashCode.Combine(this.ParameterName, this.BindingSource);
    }

    /// <summary>
    /// One HTTP method of a custom API endpoint: the method, the path below the endpoint path, the
    /// workflow module it starts and its parameter bindings. Stored as an element (named Method in
    /// an endpoint file) with HttpMethod, UrlSubSegment and StartupModule attributes and one
    /// ParameterBinding child per binding.
    /// </summary>
    [Serializable]
    public sealed class HttpActionMethodBindingConfiguration
    {
        public HttpActionMethodBindingConfiguration(string httpMethod, string urlSubSegment, StartupModule startupModule,
            ParameterBinding[] parameterBindings)
        {
            this.HttpMethod = httpMethod;
            this.UrlSubSegment = urlSubSegment ?? string.Empty;
            this.StartupModule = startupModule ?? StartupModule.Default();
            this.ParameterBindings = parameterBindings ?? Array.Empty<ParameterBinding>();
        }

        public string HttpMethod { get; }

        public string UrlSubSegment { get; }

        public StartupModule StartupModule { get; }

        public ParameterBinding[] ParameterBindings { get; }

        /// <summary>
        /// The same binding under another HTTP method (HEAD runs the GET binding).
        /// </summary>
        public HttpActionMethodBindingConfiguration CloneWithHttpMethodOverride(string httpMethod) =>
            new HttpActionMethodBindingConfiguration(httpMethod, this.UrlSubSegment, this.StartupModule, this.ParameterBindings);

        public XElement ToXml(string elementName)
        {
            var element = new XElement(elementName,
                new XAttribute("HttpMethod", this.HttpMethod ?? string.Empty),
                new XAttribute("UrlSubSegment", this.UrlSubSegment));
            if (this.StartupModule.name != null)
            {
                element.Add(new XAttribute("StartupModule", this.StartupModule.name.Value));
            }

            element.Add(this.ParameterBindings.Select(x => x.ToXml("ParameterBinding")));
            return element;
        }

        public static HttpActionMethodBindingConfiguration NewFromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            var moduleName = (string)element.Attribute("StartupModule");
            return new HttpActionMethodBindingConfiguration(
                (string)element.Attribute("HttpMethod"),
                (string)element.Attribute("UrlSubSegment"),
                string.IsNullOrEmpty(moduleName) ? StartupModule.Default() : StartupModule.NewStartupModule(moduleName),
                element.Elements("ParameterBinding").Select(ParameterBinding.NewFromXml).ToArray());
        }
    }

    /// <summary>
    /// The HTTP method names the custom API server treats specially.
    /// </summary>
    public static class ApiHttpMethods
    {
        public static bool IsHead(this string httpMethod) => string.Equals(httpMethod, "HEAD", StringComparison.Ordinal);

        public static bool IsGet(this string httpMethod) => string.Equals(httpMethod, "GET", StringComparison.Ordinal);
    }
}
