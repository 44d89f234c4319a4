// The outcome of a licence evaluation as the licence checker (src/Exchange.WebDav.cs), the licence
// mapper and validator and the licensing service (src/Morph/Engine/Email/ImapSync.cs) build and read
// it: a licence with its features, a licence error, or no licence evaluated.
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;
using EngineLicenseError = Morph.Engine.Licensing.Types.LicenseError;
using EngineLicenseFeatures = Morph.Engine.Licensing.Types.LicenseFeatures;
using EngineLicenseInfo = Morph.Engine.Licensing.Types.LicenseInfo;
using LicenseResultForClients = Morph.Engine.Licensing.Types.LicenseResultForClients;
using LicenseResultForServer = Morph.Engine.Licensing.Types.LicenseResultForServer;

[CompilationMapping(SourceConstructFlags.SumType)]
[Serializable]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
internal abstract class LicenseResult : IEquatable<LicenseResult>, IStructuralEquatable
{
	internal static class Tags
	{
		public const int Licensed = 0;
		public const int LicenseError = 1;
		public const int Unlicensed = 2;
	}

	internal LicenseResult()
	{
	}

	public abstract int Tag { get; }

	[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
	internal static LicenseResult NewLicensed(EngineLicenseInfo item1, EngineLicenseFeatures item2) => new Licensed(item1, item2);

	[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
	internal static LicenseResult NewLicenseError(EngineLicenseError item) => new LicenseError(item);

	/// <summary>
	/// The one value of the Unlicensed case (the case class takes the case's name, as callers test
	/// it with "is LicenseResult.Unlicensed").
	/// </summary>
	[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
	internal static readonly LicenseResult UnlicensedValue = new Unlicensed();

	internal bool IsLicensed => Tag == Tags.Licensed;

	internal bool IsLicenseError => Tag == Tags.LicenseError;

	internal bool IsUnlicensed => Tag == Tags.Unlicensed;

	internal static LicenseResult Create(EngineLicenseInfo info, EngineLicenseFeatures features) => NewLicensed(info, features);

	internal static LicenseResult Create(EngineLicenseError error) => NewLicenseError(error);

	/// <summary>
	/// What the engine runs under: the features of a licence, or the error that leaves it without
	/// one. No evaluated licence counts as a licence not specified.
	/// </summary>
	internal LicenseOutcome ToOutcome(EnvironmentInfo environment)
	{
		switch (this)
		{
			case Licensed licensed:
				return LicenseOutcome.NewFeatureLicense(licensed.Item2);
			case LicenseError error:
				return LicenseOutcome.NewEmptyLicense(error.Item);
			default:
				return LicenseOutcome.NewEmptyLicense(EngineLicenseError.LicenseNotSpecified);
		}
	}

	internal LicenseOutcome GetOutcome(EnvironmentInfo environment) => ToOutcome(environment);

	/// <summary>
	/// The form desktop and other clients get: the licence info, or the error; on the desktop an
	/// error comes as the fallback to the free licence, which carries the error.
	/// </summary>
	internal LicenseResultForClients ToClientResult(EnvironmentInfo environment)
	{
		switch (this)
		{
			case Licensed licensed:
				return LicenseResultForClients.NewLicense(licensed.Item1);
			case LicenseError error:
				return environment.IsDesktop
					? LicenseResultForClients.NewFallbackFreeLicense(error.Item)
					: LicenseResultForClients.NewError(error.Item);
			default:
				return LicenseResultForClients.NotSpecifiedError();
		}
	}

	internal LicenseResultForClients ForClients(EnvironmentInfo environment) => ToClientResult(environment);

	/// <summary>
	/// The form the server gets: the licence details with the server features. Outside a server,
	/// and for a licence without server features, it is an error.
	/// </summary>
	internal LicenseResultForServer ToServerResult(EnvironmentInfo environment)
	{
		if (!environment.IsServer)
		{
			return LicenseResultForServer.NewError(EngineLicenseError.NewLicenseInternalError(new Exception("A server licence result is made only in a server environment.")));
		}
		switch (this)
		{
			case Licensed licensed when licensed.Item2.ServerFeatures != null:
				return LicenseResultForServer.NewLicense(licensed.Item1.LicenseDetails, licensed.Item2.ServerFeatures.Value);
			case Licensed _:
				return LicenseResultForServer.NewError(EngineLicenseError.NewLicenseInternalError(new Exception("The licence holds no server features.")));
			case LicenseError error:
				return LicenseResultForServer.NewError(error.Item);
			default:
				return LicenseResultForServer.NotSpecifiedError();
		}
	}

	[Serializable]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	internal sealed class Licensed : LicenseResult
	{
		internal readonly EngineLicenseInfo item1;
		internal readonly EngineLicenseFeatures item2;

		internal Licensed(EngineLicenseInfo item1, EngineLicenseFeatures item2)
		{
			this.item1 = item1;
			this.item2 = item2;
		}

		public override int Tag => Tags.Licensed;

		[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
		public EngineLicenseInfo Item1 => item1;

		[CompilationMapping(SourceConstructFlags.Field, 0, 1)]
		public EngineLicenseFeatures Item2 => item2;
	}

	[Serializable]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	internal sealed class LicenseError : LicenseResult
	{
		internal readonly EngineLicenseError item;

		internal LicenseError(EngineLicenseError item)
		{
			this.item = item;
		}

		public override int Tag => Tags.LicenseError;

		[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
		public EngineLicenseError Item => item;
	}

	[Serializable]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	internal sealed class Unlicensed : LicenseResult
	{
		internal Unlicensed()
		{
		}

		public override int Tag => Tags.Unlicensed;
	}

	internal object __DebugDisplay() => ToString();

	public override string ToString() => this switch
	{
		Licensed l => "Licensed (" + l.item1 + ", " + l.item2 + ")",
		LicenseError e => "LicenseError " + e.item,
		_ => "Unlicensed"
	};

	public bool Equals(LicenseResult obj, IEqualityComparer comp)
	{
		if (obj is null || Tag != obj.Tag)
		{
			return false;
		}
		switch (this)
		{
			case Licensed l:
				var other = (Licensed)obj;
				return ((IStructuralEquatable)l.item1).Equals(other.item1, comp) && ((IStructuralEquatable)l.item2).Equals(other.item2, comp);
			case LicenseError e:
				return e.item.Equals(((LicenseError)obj).item, comp);
			default:
				return true;
		}
	}

	public bool Equals(object obj, IEqualityComparer comp) => obj is LicenseResult other && Equals(other, comp);

	public bool Equals(LicenseResult obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

	public override bool Equals(object obj) => obj is LicenseResult other && Equals(other);

	public int GetHashCode(IEqualityComparer comp)
	{
		switch (this)
		{
			case Licensed l:
				int hash = ((IStructuralEquatable)l.item2).GetHashCode(comp);
				return -1640531527 + (((IStructuralEquatable)l.item1).GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
			case LicenseError e:
				return -1640531527 + (e.item.GetHashCode(comp) + ((1 << 6) + (1 >> 2)));
			default:
				return Tag;
		}
	}

	public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
}

/// <summary>
/// What the engine runs under once a licence is evaluated: its features, or the error that leaves
/// it without a licence.
/// </summary>
[CompilationMapping(SourceConstructFlags.SumType)]
[Serializable]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
internal abstract class LicenseOutcome : IEquatable<LicenseOutcome>, IStructuralEquatable
{
	internal static class Tags
	{
		public const int EmptyLicense = 0;
		public const int FeatureLicense = 1;
	}

	internal LicenseOutcome()
	{
	}

	public abstract int Tag { get; }

	[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
	internal static LicenseOutcome NewEmptyLicense(EngineLicenseError error) => new EmptyLicense(error);

	[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
	internal static LicenseOutcome NewFeatureLicense(EngineLicenseFeatures features) => new FeatureLicense(features);

	internal bool IsEmptyLicense => Tag == Tags.EmptyLicense;

	internal bool IsFeatureLicense => Tag == Tags.FeatureLicense;

	[Serializable]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	internal sealed class EmptyLicense : LicenseOutcome
	{
		internal readonly EngineLicenseError error;

		internal EmptyLicense(EngineLicenseError error)
		{
			this.error = error;
		}

		public override int Tag => Tags.EmptyLicense;

		[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
		public EngineLicenseError Error => error;
	}

	[Serializable]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	internal sealed class FeatureLicense : LicenseOutcome
	{
		internal readonly EngineLicenseFeatures features;

		internal FeatureLicense(EngineLicenseFeatures features)
		{
			this.features = features;
		}

		public override int Tag => Tags.FeatureLicense;

		[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
		public EngineLicenseFeatures Features => features;
	}

	internal object __DebugDisplay() => ToString();

	public override string ToString() => this switch
	{
		EmptyLicense e => "EmptyLicense " + e.error,
		FeatureLicense f => "FeatureLicense " + f.features,
		_ => base.ToString()
	};

	public bool Equals(LicenseOutcome obj, IEqualityComparer comp)
	{
		if (obj is null || Tag != obj.Tag)
		{
			return false;
		}
		return this switch
		{
			EmptyLicense e => e.error.Equals(((EmptyLicense)obj).error, comp),
			FeatureLicense f => ((IStructuralEquatable)f.features).Equals(((FeatureLicense)obj).features, comp),
			_ => false
		};
	}

	public bool Equals(object obj, IEqualityComparer comp) => obj is LicenseOutcome other && Equals(other, comp);

	public bool Equals(LicenseOutcome obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

	public override bool Equals(object obj) => obj is LicenseOutcome other && Equals(other);

	public int GetHashCode(IEqualityComparer comp)
	{
		int itemHash = this switch
		{
			EmptyLicense e => e.error.GetHashCode(comp),
			FeatureLicense f => ((IStructuralEquatable)f.features).GetHashCode(comp),
			_ => 0
		};
		return -1640531527 + (itemHash + ((Tag << 6) + (Tag >> 2)));
	}

	public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
}
