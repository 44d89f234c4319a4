/*
 * Wraps the array of connectors offered to the file manager.
 */
namespace Morph.Server.Dto.V1.FileManager
{
    public class ConnectorsListDto
    {
        public ConnectorsListItemDto[] Connectors { get; set; }
    }
}
