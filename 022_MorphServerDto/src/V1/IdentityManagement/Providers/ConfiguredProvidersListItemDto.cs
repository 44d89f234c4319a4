/*
 * One provider entry, with flags for user and group support and the form fields used for each.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class ConfiguredProvidersListItemDto
{
    public IdPDefinitionDto IdPDefinition { get; set; }
    public bool SupportUsers { get; set; }
    public bool SupportGroups { get; set; }
    /// <summary>
    /// Both field arrays default to empty, so a new instance holds empty lists rather than null.
    /// </summary>
    public FormFieldConfigurationDto[] UserFields { get; set; } = [];
    public FormFieldConfigurationDto[] GroupFields { get; set; } = [];
}
