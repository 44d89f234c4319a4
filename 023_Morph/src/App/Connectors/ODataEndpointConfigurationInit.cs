/*
 * Converts OData columns to and from XML. A static constructor, which the runtime runs once before
 * ConfigurationInitFlag is first accessed, sets ODataEndpointConfiguration.version to 1 and
 * initState to 6. ColumnToXmlConverter and XmlToColumnConverter are stateless F# functions, each
 * with one shared Instance. The shape one writes, a Column element with a Type attribute and the
 * name as its text, is the shape the other reads.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    internal static class ODataEndpointConfigurationInit {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int ConfigurationInitFlag;
        
        static ODataEndpointConfigurationInit() {
            Morph.Server.FSLogic.Models.CustomApiServer.ODataEndpointConfiguration.version = 1;
            Morph.Server.FSLogic.Models.CustomApiServer.ODataEndpointConfiguration.initState = 6;
        }
        
        [global::System.Serializable()]
        internal sealed class ColumnToXmlConverter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn, global::System.Xml.Linq.XElement> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ColumnToXmlConverter() {
            }
            
            public override global::System.Xml.Linq.XElement Invoke(Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn col) {
                // For example, a column named Price with typeName Decimal becomes <Column
                // Type="Decimal">Price</Column>.
                return new global::System.Xml.Linq.XElement(global::System.Xml.Linq.XName.Get("Column"), new object[] {
                            new global::System.Xml.Linq.XAttribute(global::System.Xml.Linq.XName.Get("Type"), col.typeName),
                            col.name});
            }
            
            internal static readonly ODataEndpointConfigurationInit.ColumnToXmlConverter Instance = new ODataEndpointConfigurationInit.ColumnToXmlConverter();
        }
        
        [global::System.Serializable()]
        internal sealed class XmlToColumnConverter : Microsoft.FSharp.Core.FSharpFunc<global::System.Xml.Linq.XElement, Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal XmlToColumnConverter() {
            }
            
            public override Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn Invoke(global::System.Xml.Linq.XElement el) {
                // The element's whole text becomes the first constructor argument, and its Type
                // attribute, read through Helper.xattr, becomes the second. XElement.Value joins
                // the text of all descendants, so any nested child elements would be merged into
                // the name.
                return new Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn(el.Value, Morph.Server.FSLogic.Helpers.Helper.xattr(el, "Type"));
            }
            
            internal static readonly ODataEndpointConfigurationInit.XmlToColumnConverter Instance = new ODataEndpointConfigurationInit.XmlToColumnConverter();
        }
    }
}
