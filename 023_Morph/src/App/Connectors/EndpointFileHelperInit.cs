/*
 * A static constructor fills in the default endpoint names and initState values of
 * ApiEndpointFileHelper and ODataEndpointFileHelper, and the runtime runs it once before InitFlag
 * is first accessed. Two stateless two-argument F# functions wrap each helper's
 * getTmpEndpointFilePath, and each keeps one shared Instance. Because they derive from
 * OptimizedClosures.FSharpFunc, InvokeFast can call their Invoke(location, name) directly without
 * building an intermediate closure, which is how validateEndpointName calls its getTmpFilePath
 * argument.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Helpers;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    internal static class EndpointFileHelperInit {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int InitFlag;
        
        static EndpointFileHelperInit() {
            // These names are the kind of value validateEndpointName takes as defaultName. With
            // "Endpoint" it checks room for "Endpoint (999)", 14 characters, and with
            // "OData_Endpoint" it checks room for "OData_Endpoint (999)", 20 characters.
            Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointFileHelper.defaultEndpointName = "Endpoint";
            Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointFileHelper.initState = 1;
            Morph.Server.FSLogic.Models.CustomApiServer.ODataEndpointFileHelper.defaultEndpointName = "OData_Endpoint";
            Morph.Server.FSLogic.Models.CustomApiServer.ODataEndpointFileHelper.initState = 1;
        }
        
        [global::System.Serializable()]
        internal sealed class ApiEndpointTmpPathProvider : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, string, string> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ApiEndpointTmpPathProvider() {
            }
            
            /// <summary>
            /// Passes both arguments through unchanged to the API helper, location first and
            /// endpoint name second.
            /// </summary>
            public override string Invoke(string configurationFilesLocation, string endpointName) {
                return Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointFileHelper.getTmpEndpointFilePath(configurationFilesLocation, endpointName);
            }
            
            internal static readonly EndpointFileHelperInit.ApiEndpointTmpPathProvider Instance = new EndpointFileHelperInit.ApiEndpointTmpPathProvider();
        }
        
        [global::System.Serializable()]
        internal sealed class ODataEndpointTmpPathProvider : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, string, string> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ODataEndpointTmpPathProvider() {
            }
            
            /// <summary>
            /// Does the same forwarding as the API provider but calls the OData helper, so only the
            /// path rule differs.
            /// </summary>
            public override string Invoke(string configurationFilesLocation, string endpointName) {
                return Morph.Server.FSLogic.Models.CustomApiServer.ODataEndpointFileHelper.getTmpEndpointFilePath(configurationFilesLocation, endpointName);
            }
            
            internal static readonly EndpointFileHelperInit.ODataEndpointTmpPathProvider Instance = new EndpointFileHelperInit.ODataEndpointTmpPathProvider();
        }
    }
}
