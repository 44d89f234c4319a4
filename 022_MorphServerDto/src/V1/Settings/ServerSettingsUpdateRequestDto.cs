/*
 * Settings update request: a subset of ServerSettingsDto without the system folder or license
 * file, using a separate nullable SSL configuration type.
 */
using Morph.Server.Dto.Types;
using Morph.Server.Dto.V1.OutgoingSslConnectionSettings;

namespace Morph.Server.Dto.V1.Settings;

public class ServerSettingsUpdateRequestDto
{
    public string? LogsFolder { get; set; }

    public string? ServerHost { get; set; }

    public int? ServerPort { get; set; }

    public SwitchState SpacesListing { get; set; }

    public ConfigureOutgoingSslSettingsDto? OutgoingSslSettings { get; set; }
}
