/*
 * Carries a single flag saying whether connectors may be viewed.
 */
namespace Morph.Server.Dto.Catalog;

public class ConnectorsPermissionsDto
    {
        public bool CanView { get; set; }
    }
