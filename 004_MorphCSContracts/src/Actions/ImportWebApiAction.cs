/*
 * Describes a step that sends a GET request to a web location and loads the parsed JSON or XML
 * response as a table. The location can be refined by a path, URL parameters and HTTP headers.
 * These four objects and the parsing mode are validated, scanned for column and parameter
 * references, saved to and read from XML, deep-copied and turned into documentation, each time by
 * delegating to each object in the same order. The web location either holds its own address or
 * points to a data connector, and the connector members expose that connector only while the
 * location is in connector mode.
 */
namespace Morph.CSContracts.Actions
{
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.DataServices;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The attributes file the step under Import/API, mark it as a data importer and exclude it for
    /// the OData system.
    /// </summary>
    [ActionCategory("Import", "API"), DisplayName("Import from Web API"), HelpTopic("importwebapi"), MiniHelp("Send a GET request to a web API and automatically parse the JSON/XML response into a tabular dataset."), ActionCapability(ActionCapability.ImportData), System(SystemAttributeMode.Exclude, new KnownSystem[] { KnownSystem.OData })]
    public class ImportWebApiAction : ActionBase, IActionWithDataConnector<WebLocationDataConnector>, IActionWithDataConnector
    {
        // Not set by the constructor, so it keeps the enum's default until assigned; ReadOverride
        // falls back to Sparse when the attribute is missing.
        private JsonParsingMode parsingMode;
        private WebLocationDefinition webLocationDefinition;
        private TypifiedText path;
        private TypifiedTextPairCollection urlParameters;
        private HttpHeaderCollection headers;

        public ImportWebApiAction() : base(1, 1)
        {
            this.webLocationDefinition = new WebLocationDefinition();
            this.path = new TypifiedText(TypifiedTextType.Text);
            this.urlParameters = new TypifiedTextPairCollection("Type of input", "Display name", "Value", " ");
            this.headers = new HttpHeaderCollection();
        }

        public 
            WebLocationDefinition WebLocationDefinition
        {
            get
            {
                return this.webLocationDefinition;
            }
            set
            {
                this.webLocationDefinition = value;
            }
        }

        // Returns null unless the web location is in connector mode, so callers that treat the
        // step as connector-based must handle null when a plain address is used.
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                if (this.WebLocationDefinition.Type != WebLocationType.DataConnector)
                {
                    return null;
                }
                return this.WebLocationDefinition.DataConnectorDefinition;
            }
        }

        // Type is switched first so the location is in connector mode, and DataConnectorDefinition
        // then returns the definition that now holds the reference.
        public void SetDataConnectorReference(string name, bool isShared)
        {
            this.WebLocationDefinition.Type = WebLocationType.DataConnector;
            this.WebLocationDefinition.DataConnectorDefinition.SetReference(name, isShared);
        }

        // Always Inbound, whatever the settings.
        public DependencyKind DependencyKind => 
            DependencyKind.Inbound;

        public TypifiedText Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        public TypifiedTextPairCollection UrlParameters
        {
            get
            {
                return this.urlParameters;
            }
            set
            {
                this.urlParameters = value;
            }
        }

        public HttpHeaderCollection Headers
        {
            get
            {
                return this.headers;
            }
            set
            {
                this.headers = value;
            }
        }

        public JsonParsingMode ParsingMode
        {
            get
            {
                return this.parsingMode;
            }
            set
            {
                this.parsingMode = value;
            }
        }

        // Each setting adds its own errors to res, resolved against the module's parameters and
        // the first input; URL parameters are reported with the labels Key and Value.
        protected override void ValidatePropertiesOverride(Morph.CSContracts.Errors.ErrorCollection res)
        {
            this.WebLocationDefinition.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
            this.Path.ValidateProperties(res, "Path", false, this.Module.Parameters, this.FirstInput);
            this.UrlParameters.ValidateProperties(res, this.Module.Parameters, this.FirstInput, "Key", "Value");
            this.Headers.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
        }

        public override string Description
        {
            get
            {
                // Returns null while any property is invalid, so no description is built from
                // incomplete settings.
                if (!this.ArePropertiesValid)
                {
                    return null;
                }
                // Example: with a valid location and a path set, the result reads "Send GET
                // request to <location> (Path: <path text>)"; with no path the parenthesis is left
                // out.
                string result = "Send GET request to " + this.WebLocationDefinition.Description;
                if (this.Path.HasValue)
                {
                    result = result + " (Path: " + this.Path.ToString("", "Not specified", false, string.Empty) + ")";
                }
                return result;
            }
        }

        public override void CollectColumnNames()
        {
            this.WebLocationDefinition.CollectColumnNames(base.RefColumnNames);
            this.Path.CollectColumnNames(base.RefColumnNames);
            this.UrlParameters.CollectColumnNames(base.RefColumnNames);
            this.Headers.CollectColumnNames(base.RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            this.WebLocationDefinition.CollectParameterNames(base.RefParameterNames);
            // The path adds names only when it has a value: a Text path is scanned for embedded
            // parameter references, a Parameter path is itself a parameter name, and any other
            // path type adds nothing.
            if (this.Path.HasValue)
            {
                if (this.Path.Type == TypifiedTextType.Text)
                {
                    base.RefParameterNames.AddRange(ParameterTextTemplate.CollectParamNamesFromText(this.Path.Value));
                }
                else if (this.Path.Type == TypifiedTextType.Parameter)
                {
                    base.RefParameterNames.Add(this.Path.Value);
                }
            }
            this.UrlParameters.CollectParameterNames(base.RefParameterNames);
            this.Headers.CollectParameterNames(base.RefParameterNames);
        }

        // Element names must match those written by Save.
        public override void ReadOverride(XElement data)
        {
            this.WebLocationDefinition.Read(data.Element("WebLocg"));
            this.Path.Read(data.Element("Path"));
            this.UrlParameters.Read(data.Element("UrlParameters"));
            this.Headers.Read(data.Element("Headers"));
            this.ParsingMode = data.GetXAttributeEnumValue<JsonParsingMode>("ParsingMode", JsonParsingMode.Sparse);
        }

        public override XElement Save(string name)
        {
            XElement element1 = base.Save(name);
            // Children are added under the same names ReadOverride looks up; the parsing mode is
            // stored as an attribute, not as a child element.
            element1.Add(new object[] { this.WebLocationDefinition.Save("WebLocg"), this.Path.Save("Path"), this.UrlParameters.Save("UrlParameters"), this.Headers.Save("Headers"), XmlUtil.CreateAttribute("ParsingMode", this.ParsingMode) });
            return element1;
        }

        public override ActionBase Clone()
        {
            // Each reference-type setting is cloned so that edits to the copy do not reach this
            // step; ParsingMode is an enum and is copied by value.
            ImportWebApiAction action = base.Clone<ImportWebApiAction>();
            action.WebLocationDefinition = this.WebLocationDefinition.Clone();
            action.Path = this.Path.Clone();
            action.UrlParameters = this.UrlParameters.Clone();
            action.Headers = this.Headers.Clone();
            action.ParsingMode = this.ParsingMode;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Example: with a path, str becomes "The specified <path>. The response is parsed as
            // the data to be loaded."; without one it starts with "." alone. It is passed as the
            // closing text of the location's documentation.
            string str = this.Path.HasValue ? ("The specified " + this.Path.ToString("", "Not specified", false, string.Empty) + ".") : ".";
            str = str + " The response is parsed as the data to be loaded.";
            this.WebLocationDefinition.GenerateDocumentation(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, "The request is sent to the following URL using the GET method:", str);
            // The URL parameter and header sections are added only when their lists are neither
            // null nor empty.
            if (!this.UrlParameters.IsListNullOrEmpty<TypifiedTextPair>())
            {
                step.AddParagraph("The params of the given type are added to the URL:");
                this.UrlParameters.GenerateDocumentation(step, "Key", "Value", true);
            }
            if (!this.Headers.IsListNullOrEmpty<HttpHeader>())
            {
                step.AddParagraph("And the custom HTTP headers are included in the request:");
                this.Headers.GenerateDocumentation(step);
            }
            // The closing sentence names the parsing mode through its enum description.
            step.AddParagraph("The response must follow a convention of " + EnumUtil.GetEnumDescription(this.ParsingMode) + ".");
        }
    }
}
