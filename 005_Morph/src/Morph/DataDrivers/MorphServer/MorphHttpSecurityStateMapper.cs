/*
 * Translates between the application's HTTP security state and the SDK's in both directions,
 * pairing PlainHttp with the SDK's Default. Any value outside the three mapped pairs throws
 * NotSupportedException.
 */
using System;
using Morph.CSContracts;
using Morph.Server.Sdk.Model;
using SdkModel = Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

public static class MorphHttpSecurityStateMapper {

	public static SdkModel.HttpSecurityState Convert(MorphServerHttpSecurityState state) {

		return state switch {
			MorphServerHttpSecurityState.ForcedHttps => HttpSecurityState.ForceHttps,
			MorphServerHttpSecurityState.PlainHttp => HttpSecurityState.Default,
			MorphServerHttpSecurityState.ForcedHttp => HttpSecurityState.ForceHttp,
			_ => throw new NotSupportedException("Conversion is not supported"),
		};
	}

	public static MorphServerHttpSecurityState Convert(SdkModel.HttpSecurityState state) {
		
		return state switch {
			HttpSecurityState.ForceHttps => MorphServerHttpSecurityState.ForcedHttps,
			HttpSecurityState.Default => MorphServerHttpSecurityState.PlainHttp,
			HttpSecurityState.ForceHttp => MorphServerHttpSecurityState.ForcedHttp,
			_ => throw new NotSupportedException("Conversion is not supported"),
		};
	}
}
