// The state and constructor of the licensing service whose interface members stand in
// src/Morph/Engine/Email/LicensingService.Members.cs (moved out of ImapSync.cs); LicensingService.Initialize (src/Morph/Engine/Licensing) builds it.
using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

internal sealed partial class LicensingService
{
	internal FSharpRef<LicensingService> selfReference;

	internal EnvironmentInfo environmentInfo;

	internal global::ILicenseProviderFactory licenseProviderFactory;

	/// <summary>
	/// The configuration last applied through ChangeConfigurationAsync; no licence until then.
	/// </summary>
	internal LicenseConfiguration configuration;

	internal ILicenseProvider licenseProvider;

	internal LicenseSource licenseSource;

	internal FSharpEvent<LicenseRefreshedDelegate, ValueTuple<EnvironmentInfo, LicenseResultForClients>> licenseUpdatedEvent;

	internal FSharpOption<Timer> refreshTimer;

	internal int initializationState;

	/// <summary>
	/// Starts with no licence configured; a positive refresh interval starts a timer that checks
	/// the licence again after each interval.
	/// </summary>
	internal LicensingService(EnvironmentInfo environmentInfo, TimeSpan refreshInterval, global::ILicenseProviderFactory licenseProviderFactory)
	{
		selfReference = new FSharpRef<LicensingService>(null);
		selfReference.contents = this;
		this.environmentInfo = environmentInfo;
		this.licenseProviderFactory = licenseProviderFactory;
		configuration = LicenseConfiguration.NoLicense;
		licenseProvider = licenseProviderFactory.CreateProvider(configuration);
		licenseSource = LicenseSource.NoLicense;
		licenseUpdatedEvent = new FSharpEvent<LicenseRefreshedDelegate, ValueTuple<EnvironmentInfo, LicenseResultForClients>>();
		refreshTimer = refreshInterval > TimeSpan.Zero
			? FSharpOption<Timer>.Some(new Timer(RefreshLicenseOnTick, null, refreshInterval, refreshInterval))
			: null;
		initializationState = 1;
	}

	internal EnvironmentInfo EnvironmentInfo => environmentInfo;
}
