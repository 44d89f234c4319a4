using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Xml.Linq;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models.FsTypes;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Util;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    [Serializable()]
    public class ODataEndpointConfiguration : IHasDocumentVersion
    {
        /// <summary>
        /// Fields are stored exactly as passed; the columns array is kept by reference, and Columns
        /// returns that same array instance.
        /// </summary>
        internal ODataEndpointConfiguration(ODataEndpointDefinition definition, CustomApiEndpointToggle zswitch, string dataFilePath, ODataColumn[] columns, DocumentVersion documentVersion, ApiEndpointDocumentInfoEditor editorInfo)
        {
            @switch = zswitch;
            this.editorInfo = editorInfo;
            this.documentVersion = documentVersion;
            this.definition = definition;
            this.dataFilePath = dataFilePath;
            this.columns = columns;
        }

        internal CustomApiEndpointToggle @switch;
        internal ApiEndpointDocumentInfoEditor editorInfo;
        internal DocumentVersion documentVersion;
        internal ODataEndpointDefinition definition;
        internal string dataFilePath;
        internal ODataColumn[] columns;
        internal static int version = 1; // as App.Connectors.ODataEndpointConfigurationInit sets it; nothing runs that initializer
        internal static int initState;

        public ODataEndpointDefinition Definition => definition;
        public CustomApiEndpointToggle Switch => @switch;
        public string DataFilePath => dataFilePath;
        public ODataColumn[] Columns => columns;
        public DocumentVersion DocumentVersion => documentVersion;
        public ApiEndpointDocumentInfoEditor EditorInfo => editorInfo;

        internal XElement ToXml(string name)
        {
            // Writes the Version, LastModified (ISO 8601 from editorInfo) and DocumentVersion
            // attributes first. It then appends the State, Definition, DataFilePath and Columns
            // children in that order. Each column becomes a Column element with Name and Type
            // children, the shape NewFromXml expects.
            return Helper.xaddattr("Version", version, new XElement(name))// Denotes the xml version of this item.
                .Apply(x => Helper.xaddattr("LastModified", DateTimeUtil.ToISO8601Date(editorInfo.lastModified), x))
                .Apply(x => Helper.xaddattr("DocumentVersion", documentVersion._id.ToString(), x))
                .Apply(x => x.Add(new XElement("State", @switch.IsEnabled ? "Enabled" : "Disabled")))
                .Apply(x => x.Add(definition.ToXml("Definition")))
                .Apply(x => x.Add(new XElement("DataFilePath", dataFilePath)))
                .Apply(x => x.Add(new XElement("Columns",
                    from o in columns
                    select new XElement("Column"
                        , new XElement("Name", o.Name)
                        , new XElement("Type", o.Type)
                    )
                ))
                );
        }
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not much to be done for this")]
        internal static ODataEndpointConfiguration NewFromXml(string endpointName, XElement data)
        {
            var ver = Convert.ToInt32(Helper.xattr(data, "Version"));
            // A version mismatch stops loading with a plain Exception before any other part is
            // read.
            if (ver != version) throw new Exception("Wrong OData endpoint xml version"); // Denotes the data version inside the data structure, so we can change the structure.
            var lastModifiedOpt = Helper.xattropt(data, "LastModified");
            // A missing LastModified attribute falls back to DateTime.MinValue instead of failing.
            var lastModified = lastModifiedOpt != null ? DateTimeUtil.ParseISO8601Date(lastModifiedOpt.Value) : DateTime.MinValue;
            var documentVersionOpt = Helper.xattropt(data, "DocumentVersion");
            // Without a DocumentVersion attribute a fresh id is generated, so loading the same XML
            // twice yields two different document versions.
            var documentVersion =
                documentVersionOpt != null
                ? DocumentVersion.FromString(documentVersionOpt.Value)
                : DocumentVersion.NewDocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id));
            // The State text goes through CustomApiEndpointToggle.FromString; ToXml writes it as
            // either Enabled or Disabled.
            var zswitch = Helper.xstr(data, "State").Apply(CustomApiEndpointToggle.FromString);
            // The Definition element is assumed to be present, and the caller's endpoint name, not
            // anything stored in the XML, is passed along.
            var definition = ODataEndpointDefinition.NewFromXml(data.Element("Definition")!, endpointName);
            var dataFile = Helper.xstr(data, "DataFilePath");
            // Every Column must have Name and Type children, since reading .Value on a missing one
            // throws NullReferenceException.
            var columns =
                Helper.xlistx(data, "Columns", "Column")
                .Map(o => new ODataColumn
                (
                    o.Element("Name")!.Value,
                    o.Element("Type")!.Value
                )).ToArray();

            var editorInfo = new ApiEndpointDocumentInfoEditor(lastModified);
            return new ODataEndpointConfiguration(definition, zswitch, dataFile, columns, documentVersion, editorInfo);
        }

        public XDocument ToDocument()
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null), this.Apply(b => b.ToXml("ODataEndpoint")));
        }

        public static ODataEndpointConfiguration FromDocument(XDocument doc, string endpointName)
        {
            // Uses whatever root element the document has without checking its name, and assumes
            // Root is not null.
            return NewFromXml(endpointName, doc.Root!);
        }

        /// <summary>
        /// Explicit interface member that returns the same field as the public DocumentVersion
        /// property.
        /// </summary>
        DocumentVersion IHasDocumentVersion.DocumentVersion => documentVersion;
    }
}
