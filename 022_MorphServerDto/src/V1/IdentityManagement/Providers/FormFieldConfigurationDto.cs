/*
 * Describes one provider form field: which field it is, its label, placeholder text and an
 * optional hint.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class FormFieldConfigurationDto
{
    /// <summary>
    /// Read and written as a camel-cased enum name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    public ConfiguredProviderFormFieldIdDto FieldId { get; set; }
    public string Label { get; set; }
    public string PlaceholderText { get; set; }
    public string? Hint { get; set; }
}
