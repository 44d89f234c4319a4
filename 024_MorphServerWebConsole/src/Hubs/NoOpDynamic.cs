/*
 * Lets any dynamic access succeed and do nothing: each member read, method call, direct invocation
 * and index read returns this same instance.
 */
using System.Dynamic;

namespace Morph.Server.WebConsole.Hubs {
    public class NoOpDynamic : DynamicObject {
        public override bool TryGetMember(GetMemberBinder binder, out object? result)
        {
            result = this;
            return true;
        }

        /// <summary>
        /// Because every result is this instance, chains such as x.A.B(1)[0] resolve without
        /// throwing.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object?[]? args, out object? result)
        {
            result = this;
            return true;
        }

        public override bool TryInvoke(InvokeBinder binder, object?[]? args, out object? result)
        {
            result = this;
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object?[] indexes, out object? result)
        {
            result = this;
            return true;
        }
    }
}
