/*
 * Request and response shapes for managing web space users. UpdateWebSpaceUserDto holds the
 * editable email, role, suspension flag and reason. The create, patch, batch-patch, batch-get and
 * batch-delete types build on it or list ids.
 */
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class UpdateWebSpaceUserDto 
    {
        public string Email { get; set; }

        /// <summary>
        /// Role is a flags enum, so User|Developer is the single value 3.
        /// </summary>
        public WebSpaceUserRole Role { get; set; }

        public bool IsSuspended { get; set; }

        public string SuspensionReason { get; set; }
    }

    public class CreateWebSpaceUserDto : UpdateWebSpaceUserDto
    {
         
    }

    public class PatchWebSpaceUserRequest : PatchRequest<UpdateWebSpaceUserDto> { }

    public class BatchPatchWebSpaceUserRequest : BatchPatchRequest<UpdateWebSpaceUserDto> { }

    public class BatchPatchWebSpaceUserResponse : BatchPatchResponse<PatchResponse<WebSpaceUserDto>, WebSpaceUserDto> { }

    public class BatchGetWebSpaceUserRequest
    {
        public List<string> Ids { get; set; }
    }

    public class BatchPatchWebSpaceUserByEmailResponse : BatchPatchResponse<PatchWebSpaceUserByEmailResponse, WebSpaceUserDto>
    {
        public int DuplicatesSkipped { get; set; }
    }
    
    /// <summary>
    /// Single by-email patch result that also says whether the user was newly created.
    /// </summary>
    public class PatchWebSpaceUserByEmailResponse : PatchResponse<WebSpaceUserDto>
    {
        public bool IsNewUser { get; set; }
    }
    
    public class BatchDeleteWebSpaceUserRequest
    {
        public List<string> Ids { get; set; }

    }
}
