/*
 * Declares generating a one-time token for an optional ticket id, and a boolean check of a given
 * value against an optional ticket id.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.Interfaces;

public interface IRequestOneTimeTokenService
{
    RequestOneTimeToken Generate(FSharpOption<string> tiketId);

    bool CheckAndRepay(string value, FSharpOption<string> ticketId);
}
