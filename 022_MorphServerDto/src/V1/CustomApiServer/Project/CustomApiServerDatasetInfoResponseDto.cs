/*
 * Returns a dataset's editor file info together with the API endpoints that share that dataset.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.Dto.V1.CustomApiServer.Project;

public class CustomApiServerDatasetInfoResponseDto
{	
	public ApiEndpointRefDto[] DatasetSharing { get; set; }
	
	public EditorInfoDto FileInfo { get; set; }
}
