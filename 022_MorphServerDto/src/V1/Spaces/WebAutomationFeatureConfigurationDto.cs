/*
 * Web automation feature settings, holding only the inherited enabled flag.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class WebAutomationFeatureConfigurationDto : SpaceFeatureConfigurationBaseDto
    {
    }
}
