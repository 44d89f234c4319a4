/*
 * Result of an append, carrying any warning messages as strings.
 */
namespace Morph.Server.Dto.V1.DatasetOperations
{
    public class AppendDatasetResponseDto
    {
        public string[] Warnings { get; set; }
    }
}
