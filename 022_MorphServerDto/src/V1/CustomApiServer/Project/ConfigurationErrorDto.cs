/*
 * Holds the text of one configuration error; the parameterless constructor leaves ErrorText null,
 * while the other sets it as given.
 */
namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    public sealed class ConfigurationErrorDto
    {
        public string ErrorText { get; set; }

        public ConfigurationErrorDto()
        {
        }

        public ConfigurationErrorDto(string errorText)
        {
            ErrorText = errorText;
        }
    }
}
