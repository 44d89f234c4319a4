using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.EmailModels;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Renders an e-mail template (a Razor view) with its model into subject and body.
/// </summary>
public interface IRazorTemplateRender
{
    Task<RenderedEmailTemplate> RenderEmailContentAsync(string razorTemplatePath, EmailModelBase model);
}
