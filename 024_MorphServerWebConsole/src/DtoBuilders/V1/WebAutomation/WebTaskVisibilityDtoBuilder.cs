/*
 * Maps web task visibility between the model and its DTO enum in both directions, covering the
 * same four levels each way. Each direction throws NotSupportedException for a value outside those
 * four, so adding a level means updating both methods.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebTaskVisibilityDtoBuilder
    {
        public static WebTaskVisibilityDto ToDto(WebTaskVisibility webTaskVisibility)
        {
            if (webTaskVisibility == null)
            {
                throw new ArgumentNullException(nameof(webTaskVisibility));
            }

            // The model is tested through its Is flags in a fixed order, and the first true flag
            // decides the result.
            WebTaskVisibility w = webTaskVisibility;
            if (w.IsDevelopers) return WebTaskVisibilityDto.Developers;
            if (w.IsAnyoneAuthenticated) return WebTaskVisibilityDto.AnyoneAuthenticated;
            if (w.IsGuestsAndDevelopers) return WebTaskVisibilityDto.GuestsAndDevelopers;
            if (w.IsUsersAndDevelopers) return WebTaskVisibilityDto.UsersAndDevelopers;

            throw new NotSupportedException();
        }
        
        public static WebTaskVisibility ToModel(WebTaskVisibilityDto webTaskVisibility)
        {
            switch (webTaskVisibility)
            {
                case WebTaskVisibilityDto.Developers: return WebTaskVisibility.Developers;
                case WebTaskVisibilityDto.AnyoneAuthenticated: return WebTaskVisibility.AnyoneAuthenticated;
                case WebTaskVisibilityDto.GuestsAndDevelopers: return WebTaskVisibility.GuestsAndDevelopers;
                case WebTaskVisibilityDto.UsersAndDevelopers: return WebTaskVisibility.UsersAndDevelopers;
                // Reached by a value outside the named members, such as an integer cast to the
                // enum.
                default: throw new NotSupportedException();
            }
        }
    }
}
