/*
 * Builds the user home page DTO from the home page settings and an optional list of recently used
 * space features. F# option values become null when they are None. The logo and hero become fixed
 * API paths only when a file name is set. Each recent item's tracked feature is mapped to the
 * space feature DTO enum through a nested two-way lookup table, which throws for a feature it has
 * no entry for.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.Dto.V1.UserHome;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.WebConsole.DtoBuilders.V1.UserHome;

public static class UserHomeElementsDtoBuilder
{
    /// <summary>
    /// The settings must not be null. A null recentSectionItems is allowed and leaves
    /// RecentlyUsedFeatures as the empty array set in the initializer.
    /// </summary>
    public static UserHomeElementsDto ToDto(UserHomePageSettings userHomePageSettings, RecentSectionItem[]? recentSectionItems)
    {
        if (userHomePageSettings is null)
            throw new ArgumentNullException(nameof(userHomePageSettings));

        // The logo and hero URLs never carry the stored file names: the client gets a fixed
        // endpoint path, or null when no file is configured.
        var userHomeElementsDto = new UserHomeElementsDto()
        {
            Name = userHomePageSettings.Name,
            Title = userHomePageSettings.Title,
            Description = userHomePageSettings.Description,
            BackgroundColor = OrNull(userHomePageSettings.BackgroundColor),
            LogoUrl = OptionModule.IsSome(userHomePageSettings.LogoFileName) ? "api/v1/user-home/logo" : null,
            HeroUrl = OptionModule.IsSome(userHomePageSettings.HeroFileName) ? "api/v1/user-home/hero" : null,
            Links = userHomePageSettings.Links.Select(l => new HomePageLinkDto()
            {
                Text = l.Text,
                Url = l.Url
            }).ToArray(),
            // make sure it's not treated as a null
            RecentlyUsedFeatures = Array.Empty<RecentlyUsedFeatureDto>()
        };

        
        // Returning here keeps the empty array from the initializer, so both paths return an array
        // for RecentlyUsedFeatures.
        if(recentSectionItems is null)
            return userHomeElementsDto;

        // One DTO is built per item, in the same order. An item whose TrackedFeature has no table
        // entry makes the whole call throw.
        var featuresDtos = new RecentlyUsedFeatureDto[recentSectionItems.Length];
        for (var i = 0; i < recentSectionItems.Length; i++)
        {
            var item = recentSectionItems[i];
            featuresDtos[i] = new()
            {
                SpaceName = item.SpaceName,
                FeatureType = RolePermissionsDtoBuilder.ToDto(item.TrackedFeature),
                LastActivity = item.LastVisitAt
            };
        }

        userHomeElementsDto.RecentlyUsedFeatures = featuresDtos;
        return userHomeElementsDto;
    }

    /// <summary>
    /// Unwraps an F# option into a nullable string, so None becomes null and Some("x") becomes "x".
    /// </summary>
    static string? OrNull(FSharpOption<string> opt)
    {
        if (!OptionModule.IsSome(opt))
            return null;

        return opt.Value;
    }
    
    /// <summary>
    /// Holds a two-way lookup between TrackedFeature and SpaceFeatureTypeDto, built once from the
    /// pair list. Both dictionaries come from ToDictionary, so a repeated value on either side of
    /// the pairs makes type initialization throw. A new TrackedFeature needs a pair here before
    /// ToDto can map it.
    /// </summary>
    static class RolePermissionsDtoBuilder
    {
        // NOTE - these types are actually the same, but to improve maintainability is makes sense to mirror these types.
        // In the future there will be new TrackedFeatures that could not be mapped to SpaceFeatureTypeDto.
        
        private static System.Collections.Generic.List<(TrackedFeature, SpaceFeatureTypeDto)> array = new()
        {
            ( TrackedFeature.Exports, SpaceFeatureTypeDto.Exports ),
            ( TrackedFeature.Diagrams, SpaceFeatureTypeDto.Diagrams ),
            ( TrackedFeature.Observers, SpaceFeatureTypeDto.Observers ),
            ( TrackedFeature.Notebooks, SpaceFeatureTypeDto.Notebooks ),
            ( TrackedFeature.AccessControl, SpaceFeatureTypeDto.AccessControl ),
            ( TrackedFeature.Datasources, SpaceFeatureTypeDto.Datasources ),
            ( TrackedFeature.Tasks, SpaceFeatureTypeDto.SpaceTasks ),
            ( TrackedFeature.WebFiles, SpaceFeatureTypeDto.WebFiles ),
            ( TrackedFeature.Pages, SpaceFeatureTypeDto.WebPages ),
            ( TrackedFeature.WebAutomation, SpaceFeatureTypeDto.WebAutomation ),
            ( TrackedFeature.ApiServer, SpaceFeatureTypeDto.ApiServer ),
            ( TrackedFeature.DataCatalog, SpaceFeatureTypeDto.DataCatalog )
        };

        /// <summary>
        /// Static initializers run in textual order, so the pair list must stay declared above this
        /// field or ToDictionary would be given null.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<TrackedFeature, SpaceFeatureTypeDto> DtoByModel =
            array.ToDictionary(x => x.Item1, x => x.Item2);
        
        
        private static readonly System.Collections.Generic.Dictionary<SpaceFeatureTypeDto, TrackedFeature> ModelByDto =
            array.ToDictionary(x => x.Item2, x => x.Item1);

        /// <summary>
        /// Most names match, but Tasks maps to SpaceTasks and Pages maps to WebPages.
        /// </summary>
        public static SpaceFeatureTypeDto ToDto(TrackedFeature model)
        {
            if (!DtoByModel.TryGetValue(model, out var result))
                throw new Exception("SpaceFeatureTypeD map failed");
            
            return result;
        }
        
        public static TrackedFeature ToModel(SpaceFeatureTypeDto dto)
        {
            if (!ModelByDto.TryGetValue(dto, out var result))
                throw new Exception("SpaceFeatureType map failed");
            
            return result;
        }
    }
}
