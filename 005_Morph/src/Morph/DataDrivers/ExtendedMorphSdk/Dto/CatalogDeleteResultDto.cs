namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Outcome of a catalog delete: false when the server found nothing to delete.
    /// </summary>
    public class CatalogDeleteResultDto
    {
        public bool Success { get; set; }
    }
}
