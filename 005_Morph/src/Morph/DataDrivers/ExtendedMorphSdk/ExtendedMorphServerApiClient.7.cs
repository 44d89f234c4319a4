/*
 * Declares, inside the extended server client, small private holder classes whose public fields
 * carry the client instance plus the arguments of one server call, such as keys, ids, names,
 * requests and cancellation tokens. Each holder keeps a reference back to the outer client so that
 * code working with it can reach the client's members. Of the holders in this file, only the
 * chart-streaming one has a method: it passes its stored fields and a given session to the
 * client's REST adapter and turns the result into a ServerStreamingData.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk;

public sealed partial class ExtendedMorphServerApiClient: MorphServerApiClient, IExtendedMorphServerApiClient
{
    private sealed partial class SharedConnectorCreateClosure
    {
    }

    private sealed class SessionBoolCall
    {
        public ExtendedMorphServerApiClient Client;
        public string Key;
        public string Value;
    }

    private sealed class SessionStringCall
    {
        public ExtendedMorphServerApiClient Client;
        public string Key;
    }

    private sealed class CatalogItemUpsert
    {
        public ExtendedMorphServerApiClient Client;
        public string Category;
        public Guid ItemId;
        public string Label;
        public ExtendedMorphServerApiClient.OnConflict Conflict;
    }

    private sealed class ObtainLicenseCall
    {
        public ObtainLicenseRequest Request;
        public ExtendedMorphServerApiClient Client;
    }

    /// <summary>
    /// Holds both a dataset name and a dataset id, together with a source path, a dataset DTO, a
    /// push callback and a token, so one object carries every input of an append call.
    /// </summary>
    private sealed class AppendDatasetCall
    {
        public ExtendedMorphServerApiClient Client;
        public string DatasetName;
        public string DatasetId;
        public string SourcePath;
        public AppendDatasetDto Dataset;
        public PushStreamCallback PushCallback;
        public CancellationToken Token;
    }

    private sealed class SetMutableStateCall
    {
        public MutableState Target;
        public Guid StateId;
        public string Key;
        public OverwriteBehavior Overwrite2;
        public UpdateStrategy Strategy;
        public ExtendedMorphServerApiClient Client;
        public string Value;
    }

    private sealed class CountFetcher
    {
        public ExtendedMorphServerApiClient Client;
        public string Name;
        public Guid Id;
    }

    private sealed class ExistenceChecker
    {
        public ExtendedMorphServerApiClient Client;
        public string Name;
        public Guid Id;
    }

    private sealed class EndpointSamplesFetcher
    {
        public ExtendedMorphServerApiClient Client;
        public string ApiName;
        public string EndpointName;
        public EndpointSampleType SampleType;
    }

    private sealed class ChartStreamingClosure
    {
        public ExtendedMorphServerApiClient Client;
        public string RemotePath;
        public Guid DatasetId;
        public Guid VersionId;
        public string Destination;

        /// <summary>
        /// Reads Client and all four stored values on each call, so they must be set first; a null
        /// Client fails at the first member access.
        /// </summary>
        internal async Task<ServerStreamingData> DownloadAsync(ApiSession session, CancellationToken cancellationToken)
        {
            // The transfer's progress events go to the client's TriggerOnDataDownloadProgress, and
            // the client's protection OTP token is sent with the request.
            ApiResult<FetchFileStreamData> apiResult = await Client.restAdapter.eol(session, RemotePath,
                Client.protectionOtpToken, DatasetId, VersionId, Destination,
                new Action<FileTransferProgressEventArgs>(Client.TriggerOnDataDownloadProgress), cancellationToken);
            // MapOrFail gets the API result and a mapper that copies the stream, file name and
            // file size into ServerStreamingData; the stream is passed on as is and is not read or
            // disposed here.
            return Client.MapOrFail<FetchFileStreamData, ServerStreamingData>(apiResult,
                data => new ServerStreamingData(data.Stream, data.FileName, data.FileSize));
        }
    }

    private sealed class WebHookMessagesFetcher
    {
        public WebHookGetMessagesRequest Request;
        public GatewayEndpointLink Endpoint;
        public ExtendedMorphServerApiClient Client;
        public CancellationToken Token;
    }

    private sealed class SharedConnectorDeleter
    {
        public SharedConnectorDeleteRequest Request;
        public ExtendedMorphServerApiClient Client;
        public string ConnectorName;
        public Guid ConnectorId;
        public CancellationToken Token;
    }

    private sealed partial class FileUploader
    {
        public ExtendedMorphServerApiClient Client;
        public string Category;
        public string Label;
        public string Folder;
        public Stream Content;
        public string FileName;
    }
}
