using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The ODBC data source an external actions journal is written to (an F# record), with the
    /// account and password to connect with, each of which may be None.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class JournalDbOdbcSettings : IEquatable<JournalDbOdbcSettings>, IStructuralEquatable
    {
        internal readonly string dataSourceName;
        internal readonly JournalExternalDbType dbType;
        internal readonly FSharpOption<string> userName;
        internal readonly FSharpOption<string> password;

        public JournalDbOdbcSettings(string dataSourceName, JournalExternalDbType dbType, FSharpOption<string> userName, FSharpOption<string> password)
        {
            this.dataSourceName = dataSourceName;
            this.dbType = dbType;
            this.userName = userName;
            this.password = password;
        }

        public string DataSourceName => dataSourceName;

        public JournalExternalDbType DbType => dbType;

        public FSharpOption<string> UserName => userName;

        public FSharpOption<string> Password => password;

        public bool Equals(JournalDbOdbcSettings other) =>
            other is not null && string.Equals(dataSourceName, other.dataSourceName) && dbType == other.dbType && Equals(userName, other.userName) && Equals(password, other.password);

        public bool Equals(object other, IEqualityComparer comp) => Equals(other as JournalDbOdbcSettings);

        public override bool Equals(object obj) => Equals(obj as JournalDbOdbcSettings);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        public override int GetHashCode() => HashCode.Combine(dataSourceName, dbType, userName, password);
    }

    /// <summary>
    /// Where the actions journal is kept (an F# union): the embedded database of the server, or an
    /// external ODBC data source.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class JournalDbConfiguration : IEquatable<JournalDbConfiguration>
    {
        public static class Tags
        {
            public const int Internal = 0;
            public const int External = 1;
        }

        private JournalDbConfiguration()
        {
        }

        public abstract int Tag { get; }

        public bool IsInternal => Tag == Tags.Internal;

        public bool IsExternal => Tag == Tags.External;

        public static JournalDbConfiguration Internal { get; } = new InternalCase();

        public static JournalDbConfiguration NewExternal(JournalDbOdbcSettings item) => new External(item);

        public abstract bool Equals(JournalDbConfiguration other);

        public override bool Equals(object obj) => Equals(obj as JournalDbConfiguration);

        public abstract override int GetHashCode();

        [Serializable]
        internal sealed class InternalCase : JournalDbConfiguration
        {
            public override int Tag => Tags.Internal;

            public override bool Equals(JournalDbConfiguration other) => other is not null && other.IsInternal;

            public override int GetHashCode() => Tags.Internal;

            public override string ToString() => "Internal";
        }

        [Serializable]
        public sealed class External : JournalDbConfiguration
        {
            internal readonly JournalDbOdbcSettings item;

            internal External(JournalDbOdbcSettings item)
            {
                this.item = item;
            }

            public override int Tag => Tags.External;

            public JournalDbOdbcSettings Item => item;

            public override bool Equals(JournalDbConfiguration other) => other is External e && Equals(item, e.item);

            public override int GetHashCode() => HashCode.Combine(Tags.External, item);

            /// <summary>Names the data source only; the account and password are not shown.</summary>
            public override string ToString() => $"External {item?.DataSourceName}";
        }
    }
}
