/*
 * Maps a web task's project reference to DTOs: ToDto gives the path, last edit date and signature,
 * while ToUpdateDto gives only the path. An absent optional value becomes an empty string, or null
 * for the date.
 */
using System;
using Morph.FSContracts;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskProjectDtoBuilder
    {
        public static WebTaskProjectDto ToDto(WebTaskProject model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return new WebTaskProjectDto()
            {
                ProjectPath = model.ProjectPath.NoneAsEmptyString(),
                ProjectLastEdited =
                    model.ProjectMetadata.OptionMap(x => x.ModDate).AsNullable(),
                Signature = model.ProjectMetadata
                    .OptionMap(x => x.Signature)
                    .NoneAsEmptyString()
            };
        }

        public static WebTaskUpdateProjectDto ToUpdateDto(WebTaskProject model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return new WebTaskUpdateProjectDto()
            {
                ProjectPath = model.ProjectPath.NoneAsEmptyString(),
            };
        }
    }
}
