/*
 * Renders a Razor view to a string outside any real request, producing email content. It builds a
 * throwaway ActionContext over a fresh DefaultHttpContext that uses the application's service
 * provider, then finds the view by path. The view is rendered with the given model into a
 * StringWriter, and the body is returned together with a subject the view sets in ViewBag.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.EmailModels;

namespace Morph.Server.WebConsole.Services;

public class RazorTemplateRenderer : IRazorTemplateRender
{
    private readonly IServiceProvider      _serviceProvider;
    private readonly IRazorViewEngine      _razorViewEngine;
    private readonly ITempDataProvider     _tempDataProvider;

    public RazorTemplateRenderer(IServiceProvider serviceProvider, IRazorViewEngine razorViewEngine, ITempDataProvider tempDataProvider)
    {
        _serviceProvider   = serviceProvider;
        _razorViewEngine   = razorViewEngine;
        _tempDataProvider  = tempDataProvider;
    }

    public async Task<RenderedEmailTemplate> RenderEmailContentAsync(string razorTemplatePath, EmailModelBase model)
    {
        var actionContext = new ActionContext(new DefaultHttpContext { RequestServices = _serviceProvider }, new RouteData(), new ActionDescriptor());
        // Passing false for isMainPage and ~/ as the executing path means relative template paths
        // resolve from the application root.
        var             viewResult    = _razorViewEngine.GetView("~/", razorTemplatePath, false);
        if (viewResult?.View == null)
        {
            // A missing template throws ArgumentNullException naming the path parameter rather
            // than returning an empty result.
            throw new ArgumentNullException(nameof(razorTemplatePath), "Razor template " + razorTemplatePath + " not found");
        }

        var modelStateDictionary = new ModelStateDictionary();
        // The view data carries only the model, and its model state stays empty.
        var viewDataDictionary = new ViewDataDictionary(new Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), modelStateDictionary)
        {
            Model = model,
        };
        using (var sw = new StringWriter())
        {
            var viewContext = new ViewContext(
                actionContext,
                viewResult.View,
                viewDataDictionary,
                new TempDataDictionary(actionContext.HttpContext, _tempDataProvider),
                sw,
                new HtmlHelperOptions()
            );

            await viewResult.View.RenderAsync(viewContext);

            // The view must assign ViewBag.Subject a string while rendering. Any other type, or no
            // value, gives the subject "no subject".
            string dynamicTitleData = viewContext.ViewBag.Subject as string;

            return new RenderedEmailTemplate(dynamicTitleData ?? "no subject", sw.ToString());
        }
    }
}
