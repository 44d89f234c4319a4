using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	public sealed partial class ExtendedMorphServerApiClient
	{
		/// <summary>
		/// Upload progress goes to the client's OnDataUploadProgress event.
		/// </summary>
		public Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> UploadCatalogInputDatasetAsync(ApiSession session, string spaceName, Stream datasetStream, string filename, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) =>
				ToTicketResult(restAdapter.UploadInputDataset(s, spaceName, protectionOtpToken, datasetStream, filename, TriggerOnDataUploadProgress, t)),
				cancellationToken, OperationType.File, session);
		}

		public Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> CreateCatalogInputDatasetFromSpaceFileAsync(ApiSession session, string spaceName, string path, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) =>
				ToTicketResult(restAdapter.CreateInputDatasetFromSpaceFile(s, spaceName, protectionOtpToken, path, t)),
				cancellationToken, OperationType.ShortOperation, session);
		}

		public Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> CreateCatalogInputDatasetFromResultAsync(ApiSession session, string spaceName, string resultId, string filterBase64, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			return WrappedWithSession((ApiSession s, CancellationToken t) =>
				ToTicketResult(restAdapter.CreateInputDatasetFromResult(s, spaceName, protectionOtpToken, resultId, filterBase64, t)),
				cancellationToken, OperationType.ShortOperation, session);
		}

		private static async Task<FSharpResult<CatalogInputDatasetTicketDto, Exception>> ToTicketResult(Task<ApiResult<CatalogInputDatasetTicketDto>> call)
		{
			ApiResult<CatalogInputDatasetTicketDto> result = await call.ConfigureAwait(false);
			return result.IsSucceed
				? FSharpResult<CatalogInputDatasetTicketDto, Exception>.NewOk(result.Data)
				: FSharpResult<CatalogInputDatasetTicketDto, Exception>.NewError(result.Error);
		}
	}
}
