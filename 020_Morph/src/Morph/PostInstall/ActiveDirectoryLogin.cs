using System;
using System.Collections.Generic;

namespace Morph.PostInstall
{
    /// <summary>
    /// The directory login read from the version 4 settings (password, server, user login), as the
    /// V5 migration hands it to the vault. Compared by value, field by field.
    /// </summary>
    [Serializable]
    public sealed class ActiveDirectoryLogin<TPassword, TServer, TUserLogin> : IEquatable<ActiveDirectoryLogin<TPassword, TServer, TUserLogin>>
    {
        public ActiveDirectoryLogin(TPassword password, TServer server, TUserLogin userLogin)
        {
            this.password = password;
            this.server = server;
            this.userLogin = userLogin;
        }

        public TPassword password { get; }

        public TServer server { get; }

        public TUserLogin userLogin { get; }

        public bool Equals(ActiveDirectoryLogin<TPassword, TServer, TUserLogin> other)
        {
            return other != null
                && EqualityComparer<TPassword>.Default.Equals(password, other.password)
                && EqualityComparer<TServer>.Default.Equals(server, other.server)
                && EqualityComparer<TUserLogin>.Default.Equals(userLogin, other.userLogin);
        }

        public override bool Equals(object obj) => Equals(obj as ActiveDirectoryLogin<TPassword, TServer, TUserLogin>);

        public override int GetHashCode() => HashCode.Combine(password, server, userLogin);
    }
}
