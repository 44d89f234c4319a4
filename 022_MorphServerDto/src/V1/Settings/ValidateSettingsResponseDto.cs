namespace Morph.Server.Dto.V1.Settings;

/// <summary>
/// Directory settings that passed the connection check: the handle that carries them (password included) to the
/// save request, with the login and server shown back.
/// </summary>
public class ValidateSettingsResponseDto
{
    public string Handle { get; set; }
    public string UserLogin { get; set; }
    public string Server { get; set; }
}
