/*
 * Registers Dapper type handlers so that SqlMapper can map optional F# values of string, long and
 * DateTime. The registration property exposes a Lazy<Unit> taken from DapperOptionHandlersStartup.
 * OptionHandlerRegistration is the function that makes the three AddTypeHandler calls.
 */
using System;
using Dapper;
using Microsoft.FSharp.Core;
using AuthorizationStateMachines;

namespace Morph.Server.FSLogic.DbAccess
{
    public static class DapperOptionHandlers
    {
        internal static Lazy<Unit> registration
        {
            get
            {
                return DapperOptionHandlersStartup.Registration;
            }
        }

        internal sealed class OptionHandlerRegistration : FSharpFunc<Unit, Unit>
        {
            internal OptionHandlerRegistration()
            {
            }

            public override Unit Invoke(Unit unitVar)
            {
                // SqlMapper keeps handlers in static state, so these registrations apply
                // process-wide; option types other than these three get no handler here.
                SqlMapper.AddTypeHandler<FSharpOption<string>>(new OptionHandler<string>());
                SqlMapper.AddTypeHandler<FSharpOption<long>>(new OptionHandler<long>());
                SqlMapper.AddTypeHandler<FSharpOption<DateTime>>(new OptionHandler<DateTime>());
                // null is the F# unit value.
                return null;
            }

            internal static readonly OptionHandlerRegistration Instance = new OptionHandlerRegistration();
        }
    }
}
