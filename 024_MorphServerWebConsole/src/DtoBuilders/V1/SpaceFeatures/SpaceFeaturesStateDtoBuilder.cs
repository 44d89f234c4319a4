/*
 * Gathers the runtime states of five space features from the aggregated state into one DTO. Each
 * uses the single-feature builder, and web automation uses the variant that also takes the
 * environment.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures
{
    using Morph.Server.BusinessLogic.Services;
    using Morph.Server.Dto.V1.Spaces;

    public static class SpaceFeaturesStateDtoBuilder
    {
        /// <summary>
        /// The aggregate itself is not null-checked; each feature state is null-checked inside the
        /// per-feature builder.
        /// </summary>
        public static SpaceFeaturesStateDto ToDto(AggregatedSpaceFeaturesState aggregatedSpaceFeaturesState)
        {
            return new SpaceFeaturesStateDto()
            {
                ApiServer = SpaceFeatureStateDtoBuilder.ToDto(aggregatedSpaceFeaturesState.ApiServer),
                Catalog = SpaceFeatureStateDtoBuilder.ToDto(aggregatedSpaceFeaturesState.Catalog),
                Tasks = SpaceFeatureStateDtoBuilder.ToDto(aggregatedSpaceFeaturesState.Tasks),
                WebAutomation = SpaceFeatureStateDtoBuilder.ToWebAutomationFeatureStateDto(
                    aggregatedSpaceFeaturesState.WebAutomation,
                    aggregatedSpaceFeaturesState.WebAutomationEnvironment
                ),
                SftpServer = SpaceFeatureStateDtoBuilder.ToDto(aggregatedSpaceFeaturesState.SftpServer)
            };
        }
    }
}
