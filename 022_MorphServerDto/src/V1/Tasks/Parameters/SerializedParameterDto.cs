/*
 * Holds a task parameter as a plain name string and value string.
 */
namespace Morph.Server.Dto.V1.Tasks.Parameters
{
	public class SerializedParameterDto
	{
		public string Name { get; set; }

		public string Value { get; set; }

		/// <summary>
		/// Null arguments become empty strings here. The parameterless constructor below leaves
		/// both properties null instead.
		/// </summary>
		public SerializedParameterDto(string name, string value)
		{
			Name = name ?? string.Empty;
			Value = value ?? string.Empty;
		}

		public SerializedParameterDto()
		{
		}
	}
}
