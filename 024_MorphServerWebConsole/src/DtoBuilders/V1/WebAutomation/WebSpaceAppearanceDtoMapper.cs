/*
 * Maps web space appearance between the gateway model and two DTO shapes. ToAppearanceModel builds
 * a new appearance from an update DTO, keeping the original image because the update DTO has no
 * logo. ToAppearanceDto renders the full appearance including Logo, and ToUpdateAppearanceDto
 * renders the same fields minus Logo.
 */
using System;
using Morph.Server.Dto.V1.WebAutomation.WebSpaces;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;

public static class WebSpaceAppearanceDtoMapper
{
    #region Native map from DTO to model
    
    /// <summary>
    /// The title is taken as-is, and the welcome text is converted by MessageTextDtoMapper. The
    /// image always comes from originalAppearance, so a logo cannot be changed here.
    /// </summary>
    public static GatewayWebSpaceAppearance ToAppearanceModel(
        GatewayWebSpaceAppearance originalAppearance, WebSpaceUpdateAppearanceDto dto)
    {
        if (originalAppearance is null) throw new ArgumentNullException(nameof(originalAppearance));
        if (dto is null) throw new ArgumentNullException(nameof(dto));
        
        return new GatewayWebSpaceAppearance(
            dto.WelcomeScreenTitle,
            MessageTextDtoMapper.ToModel(dto.WelcomeScreenText),
            originalAppearance.image,
            OptionExt.SomeIfNotNullOrEmptyString(dto.HeaderBackgroundColor));
    }
    
    #endregion

    #region Native map from model to DTO

    public static WebSpaceAppearanceDto ToAppearanceDto(GatewayWebSpaceAppearance appearance)
    {
        if (appearance is null) throw new ArgumentNullException(nameof(appearance));

        // With no image, Logo is null. Otherwise it is an ImageDto holding only OriginalUrl. A
        // missing background color becomes an empty string.
        return new WebSpaceAppearanceDto
        {
            Logo = OptionExt.DefaultValue(OptionExt.OptionMap(appearance.image,
                x => new ImageDto
                {
                    OriginalUrl = x.originalUrl
                }), null),
            HeaderBackgroundColor = OptionExt.DefaultValue(appearance.backgroundColor, string.Empty),
            WelcomeScreenText = MessageTextDtoMapper.ToDto(appearance.welcomeScreenText),
            WelcomeScreenTitle = appearance.welcomeScreenTitle
        };
    }
    
    #endregion

    #region Native map for update DTO

    /// <summary>
    /// The output matches ToAppearanceDto without Logo. When it is edited and passed back to
    /// ToAppearanceModel with the same original, the original image is kept.
    /// </summary>
    public static WebSpaceUpdateAppearanceDto ToUpdateAppearanceDto(GatewayWebSpaceAppearance appearance)
    {
        if (appearance is null) throw new ArgumentNullException(nameof(appearance));

        return new WebSpaceUpdateAppearanceDto
        {
            HeaderBackgroundColor = OptionExt.DefaultValue(appearance.backgroundColor, string.Empty),
            WelcomeScreenText = MessageTextDtoMapper.ToDto(appearance.welcomeScreenText),
            WelcomeScreenTitle = appearance.welcomeScreenTitle
        };
    }
    
    #endregion
}
