/*
 * Turns an F# option into a plain value, giving default(T) for None or null and the contained
 * value otherwise.
 */
using Microsoft.FSharp.Core;

namespace Morph.CSContracts.Util;

public class FSharpUtil
{
    public FSharpUtil()
	{
	}

    public static T FromOption<T>(FSharpOption<T> option)
    {
        if (option == null || option == FSharpOption<T>.None)
            return default(T);
        else
            return option.Value;

    }
}
