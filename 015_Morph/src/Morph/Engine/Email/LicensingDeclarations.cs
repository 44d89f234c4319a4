// The licensing interfaces and types that stood in ImapSync.cs beside the e-mail code, moved here unchanged.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Network;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface ILicenseProviderFactory
{
	ILicenseProvider CreateProvider(LicenseConfiguration configuration);
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface IEngineLicensingService : ILicensingService
{
	Task<FSharpResult<LicenseFeatures, Error>> ResolveLicenseForEngineAsync(CancellationToken cancellationToken);

	FSharpOption<string> GetLicenseKeyFilePath();
}

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal interface ITokenStore
{
	/// <summary>
	/// Returns whether the write succeeded; ReadToken gives None when no token is stored.
	/// </summary>
	bool WriteToken(string token);

	FSharpOption<string> ReadToken();
}

namespace Morph.Engine.Licensing
{
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface ILicensingService : IDisposable
	{
		event LicenseRefreshedDelegate LicenseUpdated;

		Task<ValueTuple<EnvironmentInfo, Types.LicenseResultForClients>> ResolveCurrentLicenseInfoAsync(System.Threading.CancellationToken cancellationToken);

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		Task<ValueTuple<EnvironmentInfo, Types.LicenseResultForClients>> PreviewLicenseInfoAsync(LicenseConfiguration configuration, System.Threading.CancellationToken cancellationToken);

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		Task<ValueTuple<EnvironmentInfo, Types.LicenseResultForClients>> ChangeConfigurationAsync(LicenseConfiguration configuration, System.Threading.CancellationToken cancellationToken);
	}

	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public delegate void LicenseRefreshedDelegate(object sender, ValueTuple<EnvironmentInfo, Types.LicenseResultForClients> licenseInfo);
}

namespace Morph.Engine.Licensing.Types
{
	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public enum AdvancedSpacesServerType
	{
		/// <summary>
		/// Team is 0, so default(AdvancedSpacesServerType) is Team.
		/// </summary>
		Team = 0,
		Enterprise = 1,
		Basic = 2,
		// The names the console's edition mapping reads: the team and basic editions.
		Professional = Team,
		Essential = Basic
	}

	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public enum DynamicLicenseType
	{
		/// <summary>
		/// The numeric values do not follow declaration order: Professional is 0 and Viewer is 1,
		/// so default(DynamicLicenseType) is Professional.
		/// </summary>
		Viewer = 1,
		Professional = 0,
		// The names the console's licence type mapping reads: the writing and the reading licence.
		Importer = Professional,
		Reader = Viewer
	}

	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public interface IDemoLicenseDataStorage
	{
		FSharpOption<Tuple<string, int>> Read();

		void Write(Tuple<string, int> data);
	}
}
