/*
 * Routes a controller action to the MOVE HTTP method, with or without a route template. All
 * instances share the one-element method list.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Routing;

namespace Morph.Server.WebConsole.Attributes;

public class HttpMoveAttribute : HttpMethodAttribute
{
    private static readonly IEnumerable<string> _supportedMethods = new[] { "MOVE" };

    public HttpMoveAttribute() : base(_supportedMethods) { }

    public HttpMoveAttribute(string template) : base(_supportedMethods, template) { }
}
