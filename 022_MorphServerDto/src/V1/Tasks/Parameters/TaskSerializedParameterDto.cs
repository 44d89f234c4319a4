/*
 * Holds one task parameter as a name and a serialized string value.
 */
namespace Morph.Server.Dto.V1.Tasks.Parameters
{
#nullable enable
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "InconsistentNaming", Justification = "External JSON API")]
    public class TaskSerializedParameterDto
    {
        public string Name { get; set; } = null!;
        public string Value { get; set; } = null!;

        /// <summary>
        /// This constructor leaves Name and Value null.
        /// </summary>
        public TaskSerializedParameterDto()
        {
        }

        public TaskSerializedParameterDto(string name, string value)
        {
            // A null argument becomes an empty string, so this constructor never stores null.
            this.Name = name ?? string.Empty;
            this.Value = value ?? string.Empty;
        }
    }
#nullable restore
}
