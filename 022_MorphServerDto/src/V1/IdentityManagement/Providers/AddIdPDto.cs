/*
 * Request to add a provider: the name validated by the base class, plus the provider type.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class AddIdPDto : UpsertIdPBaseDto
{
    public IdPTypeDto Type { get; set; }
}
