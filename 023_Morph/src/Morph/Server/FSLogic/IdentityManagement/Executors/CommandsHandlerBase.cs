using System;
using System.Linq;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.IdentityManagement.Executors
{
    /// <summary>
    /// A database error that means something to the user: it applies when the error text (of the
    /// exception or one it wraps) contains every one of its strings, and gives the exception to
    /// throw instead.
    /// </summary>
    public sealed class ConstraintErrorCase<T>
    {
        public ConstraintErrorCase(string[] patterns, Func<T, IIdentityManagementDbScope, Exception> map)
        {
            Patterns = patterns ?? Array.Empty<string>();
            Map = map ?? throw new ArgumentNullException(nameof(map));
        }

        public string[] Patterns { get; }

        public Func<T, IIdentityManagementDbScope, Exception> Map { get; }

        public bool AppliesTo(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (Patterns.All(p => e.Message.Contains(p, StringComparison.Ordinal)))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The base of the identity management command handlers: turns the database errors of a failed
    /// command into the exceptions its cases name, after the scope's pending changes are dropped.
    /// </summary>
    public abstract class CommandsHandlerBase
    {
        /// <summary>
        /// The exception to throw for a failed command: the first case that applies maps it; with
        /// none, the error itself.
        /// </summary>
        protected Exception HandleSqlCases<T>(Exception exception, IIdentityManagementDbScope scope, T entity, ConstraintErrorCase<T>[] cases)
        {
            scope?.Rollback();
            var found = (cases ?? Array.Empty<ConstraintErrorCase<T>>()).FirstOrDefault(x => x.AppliesTo(exception));
            return found == null ? exception : found.Map(entity, scope);
        }
    }
}
