/*
 * Wraps an array of partitions for listing.
 */
namespace Morph.Server.Dto.V1.FileManager
{
    public class PartitionsListDto
    {
        public PartitionDto[] Partitions { get; set; }
    }
}
