namespace Morph.Engine.Licensing.Types
{
    using System;
    using System.Collections;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// The features a licence grants the engine: seven flags and, for server licences, the server
    /// features. Immutable record; equality, ordering and hashing are those of
    /// <see cref="LicenseFeatureComparer"/>.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class LicenseFeatures : IEquatable<LicenseFeatures>, IStructuralEquatable, IComparable<LicenseFeatures>, IComparable, IStructuralComparable
    {
        internal bool unlimitedTransformations;
        internal bool unlimitedIterations;
        internal bool executePrograms;
        internal bool commandLineMode;
        internal bool fetchEmail;
        internal bool fileTransfer;
        internal bool desktopScheduler;
        internal FSharpOption<ServerFeatures> serverFeatures;

        public LicenseFeatures(bool unlimitedTransformations, bool unlimitedIterations, bool executePrograms, bool commandLineMode, bool fetchEmail, bool fileTransfer, bool desktopScheduler, FSharpOption<ServerFeatures> serverFeatures)
        {
            this.unlimitedTransformations = unlimitedTransformations;
            this.unlimitedIterations = unlimitedIterations;
            this.executePrograms = executePrograms;
            this.commandLineMode = commandLineMode;
            this.fetchEmail = fetchEmail;
            this.fileTransfer = fileTransfer;
            this.desktopScheduler = desktopScheduler;
            this.serverFeatures = serverFeatures;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool UnlimitedTransformations => unlimitedTransformations;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public bool UnlimitedIterations => unlimitedIterations;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public bool ExecutePrograms => executePrograms;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool CommandLineMode => commandLineMode;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool FetchEmail => fetchEmail;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public bool FileTransfer => fileTransfer;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public bool DesktopScheduler => desktopScheduler;

        /// <summary>Null is the F# None: no server features.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpOption<ServerFeatures> ServerFeatures => serverFeatures;

        /// <summary>The first of the two features a licence shows publicly (LicensePublicFeatures): the desktop scheduler.</summary>
        internal bool FirstPublicFeature => desktopScheduler;

        /// <summary>The second public feature: the server features.</summary>
        internal FSharpOption<ServerFeatures> SecondPublicFeature => serverFeatures;

        /// <summary>The server features, under the name the token validator reads them by.</summary>
        internal FSharpOption<ServerFeatures> Flags => serverFeatures;

        /// <summary>Every engine feature, with the server features of a server enterprise licence.</summary>
        public static LicenseFeatures ForServerEnterprise => new LicenseFeatures(true, true, true, true, true, true, true, FSharpOption<ServerFeatures>.Some(Types.ServerFeatures.ServerEnterprise));

        /// <summary>Every engine feature, with the server features of a server-for-teams licence.</summary>
        public static LicenseFeatures ForServerForTeams => new LicenseFeatures(true, true, true, true, true, true, true, FSharpOption<ServerFeatures>.Some(Types.ServerFeatures.ServerForTeams));

        /// <summary>Every engine feature, with the server features of a server basic licence.</summary>
        public static LicenseFeatures ForServerBasic => new LicenseFeatures(true, true, true, true, true, true, true, FSharpOption<ServerFeatures>.Some(Types.ServerFeatures.ServerBasic));

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LicenseFeatures, string>, Unit, string, string, LicenseFeatures>("%+A")).Invoke(this);

        public int CompareTo(LicenseFeatures obj)
        {
            if (this != null)
            {
                return obj != null ? LicenseFeatureComparer.CompareLicenseFeatureSets(this, obj, null) : 1;
            }
            return obj != null ? -1 : 0;
        }

        public int CompareTo(object obj) => CompareTo((LicenseFeatures)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            LicenseFeatures other = (LicenseFeatures)obj;
            if (this != null)
            {
                return other != null ? LicenseFeatureComparer.CompareLicenseFeatureSetsWithComparer(comp, this, other, null) : 1;
            }
            return other != null ? -1 : 0;
        }

        public int GetHashCode(IEqualityComparer comp) => this != null ? LicenseFeatureComparer.HashLicenseFeatureSet(comp, this, null) : 0;

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(LicenseFeatures obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                return obj != null && LicenseFeatureComparer.EqualLicenseFeatureSets(this, obj, comp, null);
            }
            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is LicenseFeatures other && Equals(other, comp);

        public bool Equals(LicenseFeatures obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

        public override bool Equals(object obj) => obj is LicenseFeatures other && Equals(other);
    }
}
