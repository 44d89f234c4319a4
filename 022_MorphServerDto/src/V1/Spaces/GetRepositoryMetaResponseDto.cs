/*
 * Response object wrapping repository metadata, which starts as a new, default-constructed
 * instance.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
	public sealed class GetRepositoryMetaResponseDto
	{
		public RepositoryMetadataDmodel RepositoryMetadata { get; set; } = new RepositoryMetadataDmodel();
	}
}
