using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;


namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

/// <summary>
/// Описывает кто стоит за запросом: его не идентифицированное имя и определившийся пользователь в случае, если имя удалось распознать.
/// </summary>
public class RequestIdentity
{
  public InitiatorContext InitiatorContext { get; }
  public FSharpOption<ApiServerCredential> ApiServerCredential {get;}

  public RequestIdentity(InitiatorContext initiatorContext, FSharpOption<ApiServerCredential> apiServerCredential)
  {
    InitiatorContext = initiatorContext ?? throw new ArgumentNullException(nameof(initiatorContext));
    // Not null-checked. None stands for a caller whose name was not recognised as a user.
    ApiServerCredential = apiServerCredential;
  }
}
