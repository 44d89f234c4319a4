/*
 * Serves the journal details page by rendering the shared admin index view rather than a
 * journal-specific view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic;
using Morph.Server.Dto;
using Morph.Server.WebConsole.Controllers;
using System;

namespace Morph.Server.WebConsole.Controllers
{
  [ApiVersionNeutral]
  public class JournalController : WebController
  {
    public IActionResult Details()
    {
      return View("~/Views/Admin/Index.cshtml");
    }
  }
}
