/*
 * Nested closure classes carry per-call state: the owning client, a label, and an identifier, key
 * or request. Those with methods take an ApiSession and CancellationToken, call the client's
 * restAdapter with the label and the client's protectionOtpToken, and convert the reply into a
 * streaming wrapper or an F# result. The remaining classes only hold fields here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Computations;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using CatalogItemBase = Morph.CSContracts.Catalog.CatalogItemBase;

namespace Morph.DataDrivers.ExtendedMorphSdk;

public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
{
    private sealed partial class DownloadStreamClosure
    {
        internal async Task<ServerStreamingData> OpenStaticFileDownloadStreamingAsync(ApiSession session,
            CancellationToken ct)
        {
            // The catalog id comes from casting Item to CatalogItemBase, and the source name is
            // derived from Item.ResultType. Download progress is reported through the client's
            // TriggerOnDataDownloadProgress.
            ApiResult<FetchFileStreamData> result = await Client.restAdapter.eqs(session, Label,
                Client.protectionOtpToken, ((CatalogItemBase)Item).Id,
                CatalogDtoMapper.GetStaticFileSourceName(Item.ResultType),
                Client.TriggerOnDataDownloadProgress, ct);
            // Only the stream, file name and file size of the fetched data are carried into the
            // returned ServerStreamingData.
            return Client.MapOrFail(result, x => new ServerStreamingData(x.Stream, x.FileName, x.FileSize));
        }
    }

    private sealed class AnalysisViewByItemClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public Guid Id;

        /// <summary>
        /// An unsuccessful API result is returned as the Error case instead of being thrown.
        /// XElement.Parse can still throw on malformed text, and that exception escapes through the
        /// task instead of becoming an Error.
        /// </summary>
        internal async Task<FSharpResult<AnalysisView, Exception>> GetAnalysisAsync(ApiSession session,
            CancellationToken ct)
        {
            ApiResult<RawStringResponse> result =
                await Client.restAdapter.eon(session, Label, Client.protectionOtpToken, Id, ct);
            // On failure the response body is never read, so result.Data is touched only after
            // success.
            if (!result.IsSucceed)
            {
                return FSharpResult<AnalysisView, Exception>.NewError(result.Error);
            }

            var data = new AnalysisView();
            // The raw string is parsed as a single XML element and loaded into a fresh
            // AnalysisView, so no previous view state carries over.
            data.Read(XElement.Parse(result.Data.Value), false);

            return FSharpResult<AnalysisView, Exception>.NewOk(data);
        }
    }

    private sealed class GetBoardClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public string Key;
    }

    private sealed class ResultStreamingClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public string FileId;

        internal async Task<ServerStreamingData> DownloadFileAsync(ApiSession session, CancellationToken ct)
        {
            // The file is addressed by its string FileId alone, without a source name, and
            // progress goes to the same download callback.
            ApiResult<FetchFileStreamData> result = await Client.restAdapter.eqr(session, Label,
                Client.protectionOtpToken, FileId, Client.TriggerOnDataDownloadProgress, ct);
            return Client.MapOrFail(result, x => new ServerStreamingData(x.Stream, x.FileName, x.FileSize));
        }
    }

    private sealed class AcknowledgeWebHookClosure
    {
        public WebHookAcknowledgeMessagesRequest Request;
        public GatewayEndpointLink Link;
        public ExtendedMorphServerApiClient Client;
        public CancellationToken Token;
    }

    private sealed class GetCatalogDirectoryClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public Guid Id;
        public string Path;
    }

    /// <summary>
    /// LastModified is read each time CreateStreamingData runs, so it must be assigned beforehand.
    /// If it is still null, the streaming data gets a null timestamp.
    /// </summary>
    private sealed class DatasetDownloadState
    {
        public DateTime? LastModified;

        /// <summary>
        /// Each call wraps the fetched stream, name and size together with the LastModified value
        /// current at that moment.
        /// </summary>
        internal StaticDatasetStreamingData CreateStreamingData(FetchFileStreamData data) =>
            new StaticDatasetStreamingData(data.Stream, data.FileName, data.FileSize, LastModified);
    }

    private sealed class NoContentOperationClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public string Id;
    }

    private sealed class EvaluateAssetClosure
    {
        public CatalogEvaluateAssetRequest Request;
        public ExtendedMorphServerApiClient Client;
        public string Label;
    }

    private sealed class CreateSharedConnectorClosure
    {
        public SharedConnectorCreateRequestV6 Request;
        public ExtendedMorphServerApiClient Client;
        public string Label;
    }

    private sealed class MutableStateVersionClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public MutableStateCompositeKey Key;
        public bool Flag;
    }

    private sealed partial class ComputationStreamClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string Label;
        public ScalarSuccessComputationState ComputationState;
    }
}
