/*
 * Asynchronously turns an EmailTemplate into a RenderedEmailTemplate, returned as the result of
 * RenderAsync's task.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.EmailModels;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Renders email templates
/// </summary>
public interface IEmailTemplateRenderingService
{
    Task<RenderedEmailTemplate> RenderAsync(EmailTemplate emailTemplate);
}
