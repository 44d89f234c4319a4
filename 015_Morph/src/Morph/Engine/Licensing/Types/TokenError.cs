/*
 * Represents an error from token retrieval as an F#-style union with five cases, each identified
 * by an integer tag. Tag 0 is a payload-free server-link error shared as one static instance. Tag
 * 1 is a connection error, tag 2 a server error and tag 4 a malformed case, each carrying an
 * Exception; tag 3 carries an Exception paired with a string. Each payload case is a nested
 * subclass whose constructor fixes its tag, and the Is* properties, equality and casts all rely on
 * that tag matching the runtime type. FromTokenRetrievalError converts the contract-level error
 * type into this one, and nested debug-view classes back the debugger display of each payload
 * case.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Morph.Engine.Licensing.Types;

[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public class TokenError : IEquatable<TokenError>, System.Collections.IStructuralEquatable
{
    /// <summary>
    /// Holds the case number 0 to 4. It is fixed at construction, and it tells which subclass an
    /// instance is, so the payload casts in Equals depend on it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int tagValue;
    /// <summary>
    /// The one shared value for tag 0, which has no payload and therefore needs no subclass.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TokenError serverLinkErrorValue = new TokenError(0);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TokenError ServerLinkError
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get => serverLinkErrorValue;
    }

    /// <summary>
    /// Tests the tag rather than the reference, so any instance built with tag 0 counts.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsServerLinkError => Tag == 0;

    /// <summary>
    /// The nested case constructors are internal, so code outside the assembly creates payload
    /// cases only through these factories.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static TokenError NewConnectionError(Exception item) => new ConnectionError(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsConnectionError => Tag == 1;

    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    [DebuggerNonUserCode]
    public static TokenError NewServerError(Exception item) => new ServerError(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsServerError => Tag == 2;

    /// <summary>
    /// The tuple is stored as passed, and a null tuple is accepted.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
    [DebuggerNonUserCode]
    public static TokenError NewTokenObtainigError(Tuple<Exception, string> item) => new TokenObtainigError(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsTokenObtainigError => Tag == 3;

    /// <summary>
    /// FromTokenRetrievalError never produces this case, so it comes only from direct construction.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
    [DebuggerNonUserCode]
    public static TokenError NewMalformed(Exception item) => new Malformed(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMalformed => Tag == 4;

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag => tagValue;

    /// <summary>
    /// Called by the DebuggerDisplay attribute to render the value as "%+A" text, shown without
    /// quotes because of nq.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TokenError, string>, Unit, string, string, string>("%+A")).Invoke(this);

    /// <summary>
    /// Only the static singleton and the nested subclasses call this, each passing its own fixed
    /// tag.
    /// </summary>
    [DebuggerNonUserCode]
    internal TokenError(int _tag) => tagValue = _tag;

    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TokenError, string>, Unit, string, string, TokenError>("%+A")).Invoke(this);
    /// <summary>
    /// Delegates to TokenErrorComparer and, unlike the ServerFeatures hash, forwards comp.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) => this != null ? TokenErrorComparer.GetErrorHash(comp, this, null) : 0;

    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// A null receiver equals only a null argument. Otherwise the comparison with comp is handed to
    /// TokenErrorComparer.ErrorsEqual.
    /// </summary>
    public bool Equals(TokenError obj, IEqualityComparer comp)
    {
        return this != null ? obj != null && TokenErrorComparer.ErrorsEqual(this, obj, comp, null) : obj == null;
    }
    public bool Equals(object obj, IEqualityComparer comp)
    {
        return obj is TokenError obj1 && Equals(obj1, comp);
    }
    /// <summary>
    /// Maps the contract error by its tag: tags 1 to 3 become the same-named cases here, and every
    /// other tag becomes ServerLinkError.
    /// </summary>
    public static TokenError FromTokenRetrievalError(Morph.FSContracts.LicensingTypes.TokenRetrievalError tokenError)
    {
        // Each case casts to the matching contract subclass, so a tag that disagrees with the
        // runtime type throws InvalidCastException.
        switch (tokenError.Tag)
        {
            case 1:
                return NewConnectionError(((Morph.FSContracts.LicensingTypes.TokenRetrievalError.ConnectionError)tokenError).Item);
            case 2:
                return NewServerError(((Morph.FSContracts.LicensingTypes.TokenRetrievalError.ServerError)tokenError).Item);
            case 3:
                // Builds a new Tuple from the contract case's two items rather than reusing the
                // contract's own value.
                Morph.FSContracts.LicensingTypes.TokenRetrievalError.TokenObtainigError tokenObtainigError = (Morph.FSContracts.LicensingTypes.TokenRetrievalError.TokenObtainigError)tokenError;
                Tuple<Exception, string> name = new(tokenObtainigError.Item1, tokenObtainigError.Item2);
                return NewTokenObtainigError(name);
            // Tag 0 and any unlisted tag fall back to the shared ServerLinkError, so a tag such as
            // 7 also maps here.
            default:
                return ServerLinkError;
        }
    }

    /// <summary>
    /// Tags must match first. Tag 0 is then equal at once, and tags 1 to 3 compare their Item with
    /// F# generic equality. Any remaining tag falls through to the Malformed cast, which holds only
    /// because tags stop at 4.
    /// </summary>
    public bool Equals(TokenError obj) => this != null ? obj != null && tagValue == obj.tagValue && (Tag == 0 || (Tag == 1 ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((ConnectionError)this).Item, ((ConnectionError)obj).Item) : (Tag == 2 ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((ServerError)this).Item, ((ServerError)obj).Item) : (Tag == 3 ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((TokenObtainigError)this).Item, ((TokenObtainigError)obj).Item) : LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((Malformed)this).Item, ((Malformed)obj).Item))))) : obj == null;

    /// <summary>
    /// A null or non-TokenError argument gives false.
    /// </summary>
    public sealed override bool Equals(object obj) => obj is TokenError obj1 && Equals(obj1);

    /// <summary>
    /// This is case 4. The base call fixes the tag, which is what IsMalformed and the final branch
    /// of Equals rely on.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(MalformedDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Malformed : TokenError
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Exception malformedException;

        [DebuggerNonUserCode]
        internal Malformed(Exception item)
            : base(4)
        {
            this.malformedException = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        [DebuggerNonUserCode]
        public Exception Item => malformedException;
    }

    /// <summary>
    /// This is case 1. Its tag is fixed by the base call, and FromTokenRetrievalError fills it from
    /// the contract's connection error item.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ConnectionErrorDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ConnectionError : TokenError
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Exception connectionException;

        [DebuggerNonUserCode]
        internal ConnectionError(Exception item)
            : base(1)
        {
            this.connectionException = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public Exception Item => connectionException;
    }

    /// <summary>
    /// This is case 2, with its tag fixed by the base call.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ServerErrorDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ServerError : TokenError
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Exception serverException;

        [DebuggerNonUserCode]
        internal ServerError(Exception item)
            : base(2)
        {
            this.serverException = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public Exception Item => serverException;
    }

    /// <summary>
    /// This is case 3. Its payload is a single tuple rather than two separate fields, so Item
    /// returns the pair as one value.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(TokenObtainigErrorDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class TokenObtainigError : TokenError
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Tuple<Exception, string> tokenObtainingInfo;

        [DebuggerNonUserCode]
        internal TokenObtainigError(Tuple<Exception, string> item)
            : base(3)
        {
            this.tokenObtainingInfo = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        [DebuggerNonUserCode]
        public Tuple<Exception, string> Item => tokenObtainingInfo;
    }
    /// <summary>
    /// The debugger shows this proxy in place of a Malformed value, and it only holds the wrapped
    /// instance.
    /// </summary>
    [SpecialName]
    internal sealed class MalformedDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Malformed malformed;

        [DebuggerNonUserCode]
        public MalformedDebugView(Malformed value) => malformed = value;
    }
    /// <summary>
    /// Debugger proxy for ConnectionError that wraps the instance being viewed.
    /// </summary>
    [SpecialName]
    internal sealed class ConnectionErrorDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ConnectionError connectionError;

        [DebuggerNonUserCode]
        public ConnectionErrorDebugView(ConnectionError value) => connectionError = value;
    }
    /// <summary>
    /// Debugger proxy for ServerError that wraps the instance being viewed.
    /// </summary>
    [SpecialName]
    internal sealed class ServerErrorDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ServerError serverError;

        [DebuggerNonUserCode]
        public ServerErrorDebugView(ServerError value) => serverError = value;
    }
    /// <summary>
    /// Debugger proxy for TokenObtainigError that wraps the instance being viewed.
    /// </summary>
    [SpecialName]
    internal sealed class TokenObtainigErrorDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TokenObtainigError tokenObtainingError;

        [DebuggerNonUserCode]
        public TokenObtainigErrorDebugView(TokenObtainigError value) => tokenObtainingError = value;
    }
}
