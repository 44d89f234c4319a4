using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Class encapsulating the logic around building a hmac token based on the task id and the space name normalized.
    /// </summary>
    public interface ITaskTriggerTokenSignatureBuilder
    {
        TriggerTokenValidationResult ValidateToken(IServerSpace serverSpace,
                                                   ServerJob job,
                                                   string tokenSignature,
                                                   HttpRequestDetails httpRequestDetails);

        string GenerateToken(IServerSpace serverSpace,
                             ServerJob job);
    }
}
