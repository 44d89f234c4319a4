using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The result of parsing an endpoint path (an F# union: Ok of route, Error of ex).
    /// </summary>
    [Serializable]
    public abstract class CustomRouteParseResult
    {
        internal CustomRouteParseResult()
        {
        }

        public static CustomRouteParseResult NewOk(CustomRoute route) => new Ok(route);

        public static CustomRouteParseResult NewError(Exception ex) => new Error(ex);

        public bool IsOk => this is Ok;

        public bool IsError => this is Error;

        public sealed class Ok : CustomRouteParseResult
        {
            internal Ok(CustomRoute route)
            {
                this.route = route;
            }

            public CustomRoute route { get; }
        }

        public sealed class Error : CustomRouteParseResult
        {
            internal Error(Exception ex)
            {
                this.ex = ex;
            }

            public Exception ex { get; }
        }
    }
}
