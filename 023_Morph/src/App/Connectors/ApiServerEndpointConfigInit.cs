/*
 * A static constructor sets ApiServerEndpointConfiguration.version to 1 and its initState to 5.
 * The runtime runs it once, before ConfigurationInitFlag is first read or written, so touching
 * that field is what forces these two assignments.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    internal static class ApiServerEndpointConfigInit {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int ConfigurationInitFlag;
        
        static ApiServerEndpointConfigInit() {
            Morph.Server.FSLogic.Models.CustomApiServer.ApiServerEndpointConfiguration.version = 1;
            Morph.Server.FSLogic.Models.CustomApiServer.ApiServerEndpointConfiguration.initState = 5;
        }
    }
}
