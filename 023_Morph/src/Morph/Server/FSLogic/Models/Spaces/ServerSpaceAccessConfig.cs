using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// The authentication methods configured on a space, enabled or not. A method admits sign-in
    /// only when it is enabled; GetInAnyState finds a method whatever its state, so its settings
    /// (a password) can be kept when it is switched off.
    /// </summary>
    [Serializable]
    public sealed class ServerSpaceAccessConfig
    {
        private readonly SpaceAuthentication[] configured;

        public ServerSpaceAccessConfig(IEnumerable<SpaceAuthentication> configured)
        {
            if (configured == null) throw new ArgumentNullException(nameof(configured));
            this.configured = configured.ToArray();
        }

        public SpaceAuthentication[] Configured => configured;

        public FSharpOption<T> GetInAnyState<T>() where T : SpaceAuthentication
        {
            var found = configured.OfType<T>().FirstOrDefault();
            return found == null ? FSharpOption<T>.None : FSharpOption<T>.Some(found);
        }

        /// <summary>
        /// The password method when it is enabled; None otherwise.
        /// </summary>
        public FSharpOption<PwdProtectedAuthentication> PwdProtectedAuthentication
        {
            get
            {
                var found = configured.OfType<PwdProtectedAuthentication>().FirstOrDefault(x => x.enabled);
                return found == null ? FSharpOption<PwdProtectedAuthentication>.None : FSharpOption<PwdProtectedAuthentication>.Some(found);
            }
        }

        public bool AllowAnonymousAccess => configured.OfType<AnonymousSpaceAuthentication>().Any(x => x.enabled);

        public bool AllowPwdProtectedAccess => configured.OfType<PwdProtectedAuthentication>().Any(x => x.enabled);

        public bool IsPwdProtectedPasswordSet => configured.OfType<PwdProtectedAuthentication>().Any(x => !string.IsNullOrEmpty(x.passwordHash));
    }
}
