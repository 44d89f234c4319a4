/*
 * Accepts a header value only if it contains no character below space (U+0020), such as CR, LF,
 * tab or NUL. A null value counts as valid.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public static class WebResponseHelper
{
    public static bool IsHeaderCharactersValid(string? headerCharacters)
    {
        if (headerCharacters == null)
        {
            return true;
        }

        foreach (var ch in headerCharacters.AsSpan())
        {
            if (ch < ' ')
            {
                return false;
            }
        }

        return true;
    }
}
