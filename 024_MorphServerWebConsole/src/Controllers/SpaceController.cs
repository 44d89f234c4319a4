/*
 * Renders the space home view without caching. RequireSpaceContextAttribute makes the action run
 * only with a space context.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers;

[ServiceFilter(typeof(RequireSpaceContextAttribute))]
public class SpaceController : WebController
{
    [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
    public IActionResult Index()
    {
        return View();
    }
}
