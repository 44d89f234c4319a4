/*
 * Converts the web pages mode between the file-system model enum and its DTO in both directions,
 * through the shared generic enum mapper.
 */
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.DtoBuilders.V1 {
    public static class WebPagesModeSerializer {
        public static WebPagesModeDto ToDto(WebPagesMode model) => GenericEnumDtoMapper<WebPagesModeDto, WebPagesMode>.Convert(model);

        public static WebPagesMode ToModel(WebPagesModeDto model) => GenericEnumDtoMapper<WebPagesMode, WebPagesModeDto>.Convert(model);
    }
}
