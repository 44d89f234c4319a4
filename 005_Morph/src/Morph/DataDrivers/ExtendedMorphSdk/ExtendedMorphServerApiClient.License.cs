using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	public sealed partial class ExtendedMorphServerApiClient
	{
		/// <summary>
		/// No session: the request carries only the OTP headers (see ExtendedApiEndpoints.ObtainLicense).
		/// </summary>
		public Task<FSharpResult<ObtainLicenseResponse, Exception>> ObtainLicenseAsync(ObtainLicenseRequest obtainLicenseRequest, CancellationToken cancellationToken)
		{
			if (obtainLicenseRequest == null)
			{
				throw new ArgumentNullException(nameof(obtainLicenseRequest));
			}
			ObtainLicenseRequestDto request = LicenseMapper.ToObtainLicenseRequestDto(obtainLicenseRequest);
			return WrappedNoSession(async t =>
			{
				ApiResult<ObtainLicenseResponseDto> result = await restAdapter.ObtainLicense(request, protectionOtpToken, t).ConfigureAwait(false);
				return result.IsSucceed
					? FSharpResult<ObtainLicenseResponse, Exception>.NewOk(LicenseMapper.ToObtainLicenseResponse(result.Data))
					: FSharpResult<ObtainLicenseResponse, Exception>.NewError(result.Error);
			}, cancellationToken, OperationType.ShortOperation);
		}

		public Task<FSharpResult<PreviewLicenseResponse, Exception>> PreviewLicenseAsync(ObtainLicenseRequest obtainLicenseRequest, CancellationToken cancellationToken)
		{
			if (obtainLicenseRequest == null)
			{
				throw new ArgumentNullException(nameof(obtainLicenseRequest));
			}
			ObtainLicenseRequestDto request = LicenseMapper.ToObtainLicenseRequestDto(obtainLicenseRequest);
			return WrappedNoSession(async t =>
			{
				ApiResult<PreviewLicenseResponseDto> result = await restAdapter.PreviewLicense(request, protectionOtpToken, t).ConfigureAwait(false);
				return result.IsSucceed
					? FSharpResult<PreviewLicenseResponse, Exception>.NewOk(LicenseMapper.ToPreviewLicenseResponse(result.Data))
					: FSharpResult<PreviewLicenseResponse, Exception>.NewError(result.Error);
			}, cancellationToken, OperationType.ShortOperation);
		}
	}
}
