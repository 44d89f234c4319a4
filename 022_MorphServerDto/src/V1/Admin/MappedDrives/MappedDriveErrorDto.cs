namespace Morph.Server.Dto.V1.Admin.MappedDrives
{
    /// <summary>
    /// Why a network drive could not be mapped.
    /// </summary>
    public class MappedDriveErrorDto
    {
        public string Message { get; set; }
    }
}
