using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.Hibc;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	public sealed partial class ExtendedMorphServerApiClient
	{
		/// <summary>
		/// The server takes the append under its folder route (append/{serverFolder}); the rows are
		/// pushed by pushStreamCallback. The success value is the server's warnings.
		/// </summary>
		public Task<FSharpResult<string[], Exception>> DatasetAppendAsync(ApiSession session, string spaceName, string serverFolder, string datasetFilename, DatasetEncryptionMode encryptionMode, string encryptionPassword, string[] columnNames, Morph.CSContracts.DatasetAppendMode appendMode, PushStreamCallback pushStreamCallback, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			AppendDatasetDto appendDataset = DatasetOpsMapper.ToAppendDto(encryptionMode, encryptionPassword, columnNames, appendMode);
			return WrappedWithSession(async (ApiSession s, CancellationToken t) =>
			{
				ApiResult<AppendDatasetResponseDto> result = await restAdapter.AppendDataset(s, spaceName, serverFolder, datasetFilename, appendDataset, pushStreamCallback, protectionOtpToken, t).ConfigureAwait(false);
				return result.IsSucceed
					? FSharpResult<string[], Exception>.NewOk(result.Data.Warnings)
					: FSharpResult<string[], Exception>.NewError(result.Error);
			}, cancellationToken, OperationType.File, session);
		}

		public Task<FSharpResult<FileUploadContext, Exception>> FileUploadCreateContextAsync(ApiSession session, string spaceName, UploadConsumerDefinition consumer, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			UploadConsumerDefinitionDto definition = FileUploadMapper.ToDto(consumer);
			return WrappedWithSession(async (ApiSession s, CancellationToken t) =>
			{
				ApiResult<FileUploadContextDto> result = await restAdapter.CreateUploadContext(s, spaceName, protectionOtpToken, definition, t).ConfigureAwait(false);
				return result.IsSucceed
					? FSharpResult<FileUploadContext, Exception>.NewOk(FileUploadMapper.FromDto(result.Data))
					: FSharpResult<FileUploadContext, Exception>.NewError(result.Error);
			}, cancellationToken, OperationType.ShortOperation, session);
		}

		/// <summary>
		/// Upload progress goes to the client's OnDataUploadProgress event.
		/// </summary>
		public Task<FSharpResult<UploadedFile, Exception>> FileUploadAddFileAsync(ApiSession session, string spaceName, string contextId, string slotId, Stream fileStream, string filename, CancellationToken cancellationToken)
		{
			if (session == null)
			{
				throw new ArgumentNullException(nameof(session));
			}
			return WrappedWithSession(async (ApiSession s, CancellationToken t) =>
			{
				ApiResult<UploadedFileDto> result = await restAdapter.UploadFile(s, spaceName, protectionOtpToken, contextId, slotId, fileStream, filename, TriggerOnDataUploadProgress, t).ConfigureAwait(false);
				return result.IsSucceed
					? FSharpResult<UploadedFile, Exception>.NewOk(FileUploadMapper.FromDto(result.Data))
					: FSharpResult<UploadedFile, Exception>.NewError(result.Error);
			}, cancellationToken, OperationType.File, session);
		}
	}
}
