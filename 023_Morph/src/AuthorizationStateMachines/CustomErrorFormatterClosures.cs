/*
 * Two function objects that key an error formatter by the type it handles, returning a pair of
 * formatter.SupportedType and the formatter itself. The two classes behave identically. Neither
 * holds state, so each is used through one shared Instance.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace AuthorizationStateMachines
{
    internal static class CustomErrorFormatterClosures
    {
        internal sealed class ErrorFormatterTypePairer : FSharpFunc<IErrorFormatter, Tuple<Type, IErrorFormatter>>
        {
            internal ErrorFormatterTypePairer()
            {
            }

            public override Tuple<Type, IErrorFormatter> Invoke(IErrorFormatter formatter)
            {
                // Duplicates are not checked: two formatters reporting the same SupportedType
                // produce two pairs with the same key.
                return new Tuple<Type, IErrorFormatter>(formatter.SupportedType, formatter);
            }

            internal static readonly ErrorFormatterTypePairer Instance = new ErrorFormatterTypePairer();
        }

        internal sealed class ErrorFormatterTypePairerAlt : FSharpFunc<IErrorFormatter, Tuple<Type, IErrorFormatter>>
        {
            internal ErrorFormatterTypePairerAlt()
            {
            }

            public override Tuple<Type, IErrorFormatter> Invoke(IErrorFormatter formatter)
            {
                return new Tuple<Type, IErrorFormatter>(formatter.SupportedType, formatter);
            }

            internal static readonly ErrorFormatterTypePairerAlt Instance = new ErrorFormatterTypePairerAlt();
        }
    }
}
