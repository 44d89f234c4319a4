using System;
using Morph.CSContracts;
using Morph.Server.Sdk.Model;
using SdkModel = Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

/// <summary>
/// Maps HTTPS security settings both ways between the application's enum and the SDK's enum. Any
/// value outside the three named ones throws NotSupportedException.
/// </summary>
public static class MorphHttpSecurityStateMapper {

	public static SdkModel.HttpSecurityState Convert(MorphServerHttpSecurityState state) {

		return state switch {
			MorphServerHttpSecurityState.ForceHttps => HttpSecurityState.ForceHttps,
			MorphServerHttpSecurityState.Default => HttpSecurityState.Default,
			MorphServerHttpSecurityState.ForceHttp => HttpSecurityState.ForceHttp,
			_ => throw new NotSupportedException("Conversion is not supported"),
		};
	}

	public static MorphServerHttpSecurityState Convert(SdkModel.HttpSecurityState state) {
		
		return state switch {
			HttpSecurityState.ForceHttps => MorphServerHttpSecurityState.ForceHttps,
			HttpSecurityState.Default => MorphServerHttpSecurityState.Default,
			HttpSecurityState.ForceHttp => MorphServerHttpSecurityState.ForceHttp,
			_ => throw new NotSupportedException("Conversion is not supported"),
		};
	}
}
