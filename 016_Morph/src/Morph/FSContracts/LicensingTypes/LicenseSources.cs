using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.LicensingTypes
{
    /// <summary>Why a key file could not be read: it is missing, it could not be opened (the exception), or its name has the wrong extension.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class KeyFileError : IEquatable<KeyFileError>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Missing = 0;
            public const int NotAccessible = 1;
            public const int WrongExtension = 2;
        }

        internal KeyFileError()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsMissing => Tag == Tags.Missing;
        public bool IsNotAccessible => Tag == Tags.NotAccessible;
        public bool IsWrongExtension => Tag == Tags.WrongExtension;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static KeyFileError Missing { get; } = new _Missing();

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static KeyFileError NewNotAccessible(Exception item) => new NotAccessible(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static KeyFileError WrongExtension { get; } = new _WrongExtension();


        public bool Equals(KeyFileError obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as KeyFileError);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as KeyFileError);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class _Missing : KeyFileError
        {
            internal _Missing() { }
            public override int Tag => Tags.Missing;
            internal override object[] Items => new object[] { };
        }

        [Serializable]
        public sealed class NotAccessible : KeyFileError
        {
            internal readonly Exception item;
            internal NotAccessible(Exception item) { this.item = item; }
            public override int Tag => Tags.NotAccessible;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Exception Item => item;
        }

        [Serializable]
        public sealed class _WrongExtension : KeyFileError
        {
            internal _WrongExtension() { }
            public override int Tag => Tags.WrongExtension;
            internal override object[] Items => new object[] { };
        }
    }

    /// <summary>What reading a key file gave: its content, or the error.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class KeyFileResult : IEquatable<KeyFileResult>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int KeyData = 0;
            public const int FileError = 1;
        }

        internal KeyFileResult()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsKeyData => Tag == Tags.KeyData;
        public bool IsFileError => Tag == Tags.FileError;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static KeyFileResult NewKeyData(string item) => new KeyData(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static KeyFileResult NewFileError(KeyFileError item) => new FileError(item);


        public bool Equals(KeyFileResult obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as KeyFileResult);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as KeyFileResult);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class KeyData : KeyFileResult
        {
            internal readonly string item;
            internal KeyData(string item) { this.item = item; }
            public override int Tag => Tags.KeyData;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Item => item;
        }

        [Serializable]
        public sealed class FileError : KeyFileResult
        {
            internal readonly KeyFileError item;
            internal FileError(KeyFileError item) { this.item = item; }
            public override int Tag => Tags.FileError;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public KeyFileError Item => item;
        }
    }

    /// <summary>Why no license token came from the server: no usable server link, no connection, a server error, or a refusal (with the server's detail).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class TokenRetrievalError : IEquatable<TokenRetrievalError>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int ServerLinkError = 0;
            public const int ConnectionError = 1;
            public const int ServerError = 2;
            public const int TokenObtainigError = 3;
        }

        internal TokenRetrievalError()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsServerLinkError => Tag == Tags.ServerLinkError;
        public bool IsConnectionError => Tag == Tags.ConnectionError;
        public bool IsServerError => Tag == Tags.ServerError;
        public bool IsTokenObtainigError => Tag == Tags.TokenObtainigError;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TokenRetrievalError ServerLinkError { get; } = new _ServerLinkError();

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TokenRetrievalError NewConnectionError(Exception item) => new ConnectionError(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static TokenRetrievalError NewServerError(Exception item) => new ServerError(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static TokenRetrievalError NewTokenObtainigError(Exception item1, string item2) => new TokenObtainigError(item1, item2);


        public bool Equals(TokenRetrievalError obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as TokenRetrievalError);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as TokenRetrievalError);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class _ServerLinkError : TokenRetrievalError
        {
            internal _ServerLinkError() { }
            public override int Tag => Tags.ServerLinkError;
            internal override object[] Items => new object[] { };
        }

        [Serializable]
        public sealed class ConnectionError : TokenRetrievalError
        {
            internal readonly Exception item;
            internal ConnectionError(Exception item) { this.item = item; }
            public override int Tag => Tags.ConnectionError;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Exception Item => item;
        }

        [Serializable]
        public sealed class ServerError : TokenRetrievalError
        {
            internal readonly Exception item;
            internal ServerError(Exception item) { this.item = item; }
            public override int Tag => Tags.ServerError;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public Exception Item => item;
        }

        [Serializable]
        public sealed class TokenObtainigError : TokenRetrievalError
        {
            internal readonly Exception item1;
            internal readonly string item2;
            internal TokenObtainigError(Exception item1, string item2) { this.item1 = item1; this.item2 = item2; }
            public override int Tag => Tags.TokenObtainigError;
            internal override object[] Items => new object[] { item1, item2 };
            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public Exception Item1 => item1;
            [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
            public string Item2 => item2;
        }
    }

    /// <summary>A license token as text, or why none was obtained.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class TokenResult : IEquatable<TokenResult>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int TokenData = 0;
            public const int TokenError = 1;
        }

        internal TokenResult()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsTokenData => Tag == Tags.TokenData;
        public bool IsTokenError => Tag == Tags.TokenError;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TokenResult NewTokenData(string item) => new TokenData(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TokenResult NewTokenError(TokenRetrievalError item) => new TokenError(item);


        public bool Equals(TokenResult obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as TokenResult);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as TokenResult);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class TokenData : TokenResult
        {
            internal readonly string item;
            internal TokenData(string item) { this.item = item; }
            public override int Tag => Tags.TokenData;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Item => item;
        }

        [Serializable]
        public sealed class TokenError : TokenResult
        {
            internal readonly TokenRetrievalError item;
            internal TokenError(TokenRetrievalError item) { this.item = item; }
            public override int Tag => Tags.TokenError;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public TokenRetrievalError Item => item;
        }
    }

    /// <summary>What the server tells about the token it would lease, or why it could not.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class TokenPreviewResult : IEquatable<TokenPreviewResult>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int TokenPreviewData = 0;
            public const int TokenError = 1;
        }

        internal TokenPreviewResult()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsTokenPreviewData => Tag == Tags.TokenPreviewData;
        public bool IsTokenError => Tag == Tags.TokenError;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TokenPreviewResult NewTokenPreviewData(TokenPreview item) => new TokenPreviewData(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TokenPreviewResult NewTokenError(TokenRetrievalError item) => new TokenError(item);


        public bool Equals(TokenPreviewResult obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as TokenPreviewResult);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as TokenPreviewResult);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class TokenPreviewData : TokenPreviewResult
        {
            internal readonly TokenPreview item;
            internal TokenPreviewData(TokenPreview item) { this.item = item; }
            public override int Tag => Tags.TokenPreviewData;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public TokenPreview Item => item;
        }

        [Serializable]
        public sealed class TokenError : TokenPreviewResult
        {
            internal readonly TokenRetrievalError item;
            internal TokenError(TokenRetrievalError item) { this.item = item; }
            public override int Tag => Tags.TokenError;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public TokenRetrievalError Item => item;
        }
    }

    /// <summary>Where the license comes from: a key file (its path and what reading it gave), a token from a server, or nothing.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LicenseSource : IEquatable<LicenseSource>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int KeyFile = 0;
            public const int Token = 1;
            public const int NoLicense = 2;
        }

        internal LicenseSource()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsKeyFile => Tag == Tags.KeyFile;
        public bool IsToken => Tag == Tags.Token;
        public bool IsNoLicense => Tag == Tags.NoLicense;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LicenseSource NewKeyFile(ValueTuple<string, KeyFileResult> item) => new KeyFile(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static LicenseSource NewToken(TokenResult item) => new Token(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static LicenseSource NoLicense { get; } = new _NoLicense();


        public bool Equals(LicenseSource obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as LicenseSource);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as LicenseSource);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class KeyFile : LicenseSource
        {
            internal readonly ValueTuple<string, KeyFileResult> item;
            internal KeyFile(ValueTuple<string, KeyFileResult> item) { this.item = item; }
            public override int Tag => Tags.KeyFile;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public ValueTuple<string, KeyFileResult> Item => item;
        }

        [Serializable]
        public sealed class Token : LicenseSource
        {
            internal readonly TokenResult item;
            internal Token(TokenResult item) { this.item = item; }
            public override int Tag => Tags.Token;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public TokenResult Item => item;
        }

        [Serializable]
        public sealed class _NoLicense : LicenseSource
        {
            internal _NoLicense() { }
            public override int Tag => Tags.NoLicense;
            internal override object[] Items => new object[] { };
        }
    }

    /// <summary>Like LicenseSource, for a license that is only shown, not taken.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LicensePreviewSource : IEquatable<LicensePreviewSource>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int KeyFile = 0;
            public const int Token = 1;
            public const int NoLicense = 2;
        }

        internal LicensePreviewSource()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsKeyFile => Tag == Tags.KeyFile;
        public bool IsToken => Tag == Tags.Token;
        public bool IsNoLicense => Tag == Tags.NoLicense;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LicensePreviewSource NewKeyFile(ValueTuple<string, KeyFileResult> item) => new KeyFile(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static LicensePreviewSource NewToken(TokenPreviewResult item) => new Token(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static LicensePreviewSource NoLicense { get; } = new _NoLicense();


        public bool Equals(LicensePreviewSource obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as LicensePreviewSource);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as LicensePreviewSource);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class KeyFile : LicensePreviewSource
        {
            internal readonly ValueTuple<string, KeyFileResult> item;
            internal KeyFile(ValueTuple<string, KeyFileResult> item) { this.item = item; }
            public override int Tag => Tags.KeyFile;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public ValueTuple<string, KeyFileResult> Item => item;
        }

        [Serializable]
        public sealed class Token : LicensePreviewSource
        {
            internal readonly TokenPreviewResult item;
            internal Token(TokenPreviewResult item) { this.item = item; }
            public override int Tag => Tags.Token;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public TokenPreviewResult Item => item;
        }

        [Serializable]
        public sealed class _NoLicense : LicensePreviewSource
        {
            internal _NoLicense() { }
            public override int Tag => Tags.NoLicense;
            internal override object[] Items => new object[] { };
        }
    }

    /// <summary>How the user set the license up: a key file path, a key file's content, a lease from a server (read through the getter when needed), or none.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LicenseConfiguration : IEquatable<LicenseConfiguration>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int KeyFilePath = 0;
            public const int KeyFileContent = 1;
            public const int LeaseFromServer = 2;
            public const int NoLicense = 3;
        }

        internal LicenseConfiguration()
        {
        }

        public abstract int Tag { get; }

        internal abstract object[] Items { get; }

        public bool IsKeyFilePath => Tag == Tags.KeyFilePath;
        public bool IsKeyFileContent => Tag == Tags.KeyFileContent;
        public bool IsLeaseFromServer => Tag == Tags.LeaseFromServer;
        public bool IsNoLicense => Tag == Tags.NoLicense;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LicenseConfiguration NewKeyFilePath(string item) => new KeyFilePath(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static LicenseConfiguration NewKeyFileContent(string item) => new KeyFileContent(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static LicenseConfiguration NewLeaseFromServer(Func<ServerLinkData> item) => new LeaseFromServer(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static LicenseConfiguration NoLicense { get; } = new _NoLicense();


        public bool Equals(LicenseConfiguration obj)
        {
            if (obj is null || obj.Tag != Tag) return false;
            object[] a = Items, b = obj.Items;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as LicenseConfiguration);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as LicenseConfiguration);

        public override int GetHashCode()
        {
            int num = Tag;
            foreach (object item in Items)
            {
                num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        [Serializable]
        public sealed class KeyFilePath : LicenseConfiguration
        {
            internal readonly string item;
            internal KeyFilePath(string item) { this.item = item; }
            public override int Tag => Tags.KeyFilePath;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Item => item;
        }

        [Serializable]
        public sealed class KeyFileContent : LicenseConfiguration
        {
            internal readonly string item;
            internal KeyFileContent(string item) { this.item = item; }
            public override int Tag => Tags.KeyFileContent;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public string Item => item;
        }

        [Serializable]
        public sealed class LeaseFromServer : LicenseConfiguration
        {
            internal readonly Func<ServerLinkData> item;
            internal LeaseFromServer(Func<ServerLinkData> item) { this.item = item; }
            public override int Tag => Tags.LeaseFromServer;
            internal override object[] Items => new object[] { item };
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public Func<ServerLinkData> Item => item;
        }

        [Serializable]
        public sealed class _NoLicense : LicenseConfiguration
        {
            internal _NoLicense() { }
            public override int Tag => Tags.NoLicense;
            internal override object[] Items => new object[] { };
        }
    }

    /// <summary>What the server tells about a token before it is leased.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TokenPreview
    {
        public TokenPreview(string licenseeName, string licenseeEmail, DateTime expirationDate)
        {
            LicenseeName = licenseeName;
            LicenseeEmail = licenseeEmail;
            ExpirationDate = expirationDate;
        }

        public string LicenseeName { get; }

        public string LicenseeEmail { get; }

        public DateTime ExpirationDate { get; }
    }

    /// <summary>The server a license is leased from, and the certificate it may present.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ServerLinkData
    {
        public ServerLinkData(string licenseServerUrl, FSharpOption<string> allowedCertificateFingerprint)
        {
            LicenseServerUrl = licenseServerUrl;
            AllowedCertificateFingerprint = allowedCertificateFingerprint;
        }

        public string LicenseServerUrl { get; }

        public FSharpOption<string> AllowedCertificateFingerprint { get; }
    }

    /// <summary>
    /// A license source together with the environment it is checked against.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class LicenseContext : IEquatable<LicenseContext>, IStructuralEquatable
    {
        internal readonly ValueTuple<LicenseSource, EnvironmentInfo> item;

        internal LicenseContext(ValueTuple<LicenseSource, EnvironmentInfo> item)
        {
            this.item = item;
        }

        public int Tag => 0;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LicenseContext NewLicenseContext(ValueTuple<LicenseSource, EnvironmentInfo> item) => new LicenseContext(item);

        /// <summary>The context of no license in that environment.</summary>
        public static LicenseContext NoLicense(EnvironmentInfo environment) => new LicenseContext((LicenseSource.NoLicense, environment));

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public ValueTuple<LicenseSource, EnvironmentInfo> Item => item;

        /// <summary>The environment the source is checked against.</summary>
        public EnvironmentInfo EnvironmentInfo => item.Item2;

        public bool Equals(LicenseContext obj) => obj is not null && Equals(item.Item1, obj.item.Item1) && Equals(item.Item2, obj.item.Item2);

        public override bool Equals(object obj) => Equals(obj as LicenseContext);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as LicenseContext);

        public override int GetHashCode() => HashCode.Combine(item.Item1, item.Item2);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

}
