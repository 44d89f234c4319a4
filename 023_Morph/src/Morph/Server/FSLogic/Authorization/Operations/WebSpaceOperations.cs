/*
 * Holds requirement sets for previewing a public URL and for creating a web space. Unlike most
 * sibling classes, each uses its own parameterless requirement type instead of an operation name.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

public static class WebSpaceOperations
{
    public static readonly IAuthorizationRequirement[] PreviewPublicUrlRequirements =
        new IAuthorizationRequirement[]
            {
                new WebSpacePreviewPublicUrlAuthorizationRequirement()
            };

    public static readonly IAuthorizationRequirement[] CreateWebSpaceRequirements =
        new IAuthorizationRequirement[]
            {
                new CreateWebSpaceAuthorizationRequirement()
            };
}
