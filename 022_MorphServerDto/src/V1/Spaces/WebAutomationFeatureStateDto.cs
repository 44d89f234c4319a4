/*
 * Web automation feature state: the base type and data, plus gateway and web space link details.
 */
using System;

using Morph.Server.Dto.V1.WebAutomation.Environment;

using Newtonsoft.Json;

using WebSpaceLinkDto = Morph.Server.Dto.V1.WebAutomation.Environment.WebSpaceLinkDto;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class WebAutomationFeatureStateDto : SpaceFeatureStateDto
    {
        /// <summary>
        /// Passes the state to the base constructor, which rejects null.
        /// </summary>
        public WebAutomationFeatureStateDto(SpaceFeatureStateDataDto stateDataDto) : base(stateDataDto)
        {
        }

        [JsonProperty("gateway")]
        public WebAutomationGatewayDto Gateway { get; set; }

        [JsonProperty("webSpaceLink")]
        public WebSpaceLinkDto WebSpaceLink { get; set; }
    }
}
