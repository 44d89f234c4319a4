/*
 * Three static converters pair task access, space access restriction and desktop repository access
 * with their DTO enums. Each direction is one call to GenericEnumDtoMapper, with the result type
 * as the first type argument and the source as the second. The two type arguments therefore swap
 * places between ToDto and ToModel.
 */
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class TaskAccessSerializer
    {
        public static TaskAccessModeDto ToDto(Morph.Server.FSLogic.TaskAccessMode model)
        {
            // The first type argument, TaskAccessModeDto, matches this method's return type.
            return GenericEnumDtoMapper<TaskAccessModeDto, Morph.Server.FSLogic.TaskAccessMode>
                .Convert(model);
        }

        public static Morph.Server.FSLogic.TaskAccessMode ToModel(TaskAccessModeDto model)
        {
            // The arguments are reversed from ToDto, so the model enum comes back.
            return GenericEnumDtoMapper<Morph.Server.FSLogic.TaskAccessMode, TaskAccessModeDto>
                .Convert(model);
        }
    }

    public static class SpaceAccessRestrictionSerializer
    {
        public static SpaceAccessRestrictionDto ToDto(Morph.Server.FSLogic.SpaceAccessRestriction model)
        {
            // This value holds the restriction that the catalog handlers compare with
            // PrivateForUsers.
            return GenericEnumDtoMapper<SpaceAccessRestrictionDto, Morph.Server.FSLogic.SpaceAccessRestriction>
                .Convert(model);
        }

        public static Morph.Server.FSLogic.SpaceAccessRestriction ToModel(SpaceAccessRestrictionDto model)
        {
            // Turns the DTO back into the model restriction stored on the space.
            return GenericEnumDtoMapper<Morph.Server.FSLogic.SpaceAccessRestriction, SpaceAccessRestrictionDto>
                .Convert(model);
        }
    }

    public static class RepositoryAccessForDesktopSerializer
    {
        public static RepositoryAccessForDesktopDto ToDto(Morph.Server.FSLogic.RepositoryAccessForDesktop model)
        {
            // The same two-argument pattern, used here for desktop repository access.
            return GenericEnumDtoMapper<RepositoryAccessForDesktopDto, Morph.Server.FSLogic.RepositoryAccessForDesktop>
                .Convert(model);
        }

        public static Morph.Server.FSLogic.RepositoryAccessForDesktop ToModel(RepositoryAccessForDesktopDto model)
        {
            return GenericEnumDtoMapper<Morph.Server.FSLogic.RepositoryAccessForDesktop, RepositoryAccessForDesktopDto>
                .Convert(model);
        }
    }
}
