namespace Morph.Server.Dto.V1.Admin.MappedDrives
{
    /// <summary>The drive letters a run-as account can still map a network drive to.</summary>
    public class AvailableDrivesListDto
    {
        public string[] Values { get; set; }
    }
}
