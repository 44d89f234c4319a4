/*
 * Translates an API server module state into the environment state DTO shown by the web console.
 * Failure states become error data with readable messages, and running states become operational
 * data; ToDto wraps the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.Dto.V1.CustomApiServer.Environments;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer {
    public static class ApiServerModuleStateDtoBuilder {
        static ApiEnvironmentStateDataDto Data(ApiServerModuleState state) {
            if (state == null) throw new ArgumentNullException(nameof(state));

            // Failure states are matched by type first; any other state falls through to the flag
            // checks below.
            switch (state) {
                case ApiServerModuleState.FatalLoadError error:
                    // The exception message comes first, and the inner exception message is added
                    // when present, so the error holds one or two messages.
                    var messages = new List<string> {error.Item.Message};
                    if (error.Item.InnerException != null) {
                        messages.Add(error.Item.InnerException.Message);
                    }

                    return new ApiEnvironmentStateDataDto.Error(messages.ToArray());
                case ApiServerModuleState.LicenseOverUse limited:
                    return new ApiEnvironmentStateDataDto.Error(limited.reason);
                case ApiServerModuleState.SameBaseUrlError uriState:
                    // For example, intersected spaces "a" and "b" give "Base URL intersected with
                    // space(s): a, b".
                    return new ApiEnvironmentStateDataDto.Error("Base URL intersected with space(s): " +
                                                                string.Join(", ", uriState.intersectedSpaces)
                                                               );
            }

            // Initializing is reported as an error, while reloading counts as operational; a state
            // matching none of these throws.
            if (state.IsInitializing) return new ApiEnvironmentStateDataDto.Error("Initializing");
            if (state.IsOperating) return new ApiEnvironmentStateDataDto.Operational();
            if (state.IsReloading) return new ApiEnvironmentStateDataDto.Operational();
            throw new NotSupportedException("Not supported ApiServerModuleState");
        }

        public static ApiEnvironmentStateDto ToDto(ApiServerModuleState state) =>
            new ApiEnvironmentStateDto(Data(state));
    }
}
