/*
 * Server settings: folder paths, license key file, host, optional port, spaces listing switch and
 * outgoing SSL settings.
 */
using Morph.Server.Dto.Types;
using Morph.Server.Dto.V1.OutgoingSslConnectionSettings;

namespace Morph.Server.Dto.V1.Settings;

public class ServerSettingsDto
{
    public string? SystemFolder { get; set; }

    public string? LogsFolder { get; set; }

    public string? LicenseKeyFile { get; set; }

    public string? ServerHost { get; set; }

    public int? ServerPort { get; set; }

    public SwitchState SpacesListing { get; set; }

    /// <summary>
    /// Starts as a new instance, so it is non-null unless null is assigned.
    /// </summary>
    public OutgoingSslSettingsDto OutgoingSslSettings { get; set; } = new OutgoingSslSettingsDto();
}
