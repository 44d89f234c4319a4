/*
 * A static constructor sets ApiServerEnvironmentSettings.version to 1 and its initState to 9. The
 * runtime runs it once, before SettingsInitFlag is first accessed, so both values are set here
 * only after something touches that field.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    internal static class ApiServerEnvironmentInit {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int SettingsInitFlag;
        
        static ApiServerEnvironmentInit() {
            Morph.Server.FSLogic.Models.CustomApiServer.ApiServerEnvironmentSettings.version = 1;
            Morph.Server.FSLogic.Models.CustomApiServer.ApiServerEnvironmentSettings.initState = 9;
        }
    }
}
