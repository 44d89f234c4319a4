/*
 * Serves OData for configured endpoints: a dataset request returns a data file's rows as JSON with
 * $skip/$top paging, metadata returns XML describing each enabled endpoint's columns, and the
 * service document lists the enabled endpoints with their URLs. Data files are resolved under the
 * space's public folder and deserialized into fields. The fields are cached per physical path and
 * reused only while the file's last-write time and length still match. Each response is buffered
 * fully in memory; an unknown $-option gives 501, a bad paging value 400, and a missing file 404.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.DataDrivers.Hibc;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.OData;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public class ODataHandler(IFilePathMapper filePathMapper) : IODataEndpointHandler, IODataModuleHandler {
   private IFilePathMapper _filePathMapper = filePathMapper;
    // in-process cache with size limit (entry cost = 1 per entry)
    private readonly MemoryCache _datasetCache = new(new MemoryCacheOptions { SizeLimit = 50 });
    /// <summary>
    /// An entry unused for 30 seconds is evicted, and even a busy entry is re-read after 5 minutes.
    /// </summary>
    private static readonly TimeSpan DatasetCacheSliding = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan DatasetCacheAbsolute = TimeSpan.FromMinutes(5);

    /// <summary>
    /// A cached entry counts as valid only when both stamp values equal those of the current file.
    /// </summary>
    private sealed record CachedDataset(DateTime LastWriteUtc, long Length, Field[] Fields);

    public async Task<IApiServerActionResult> HandleAsync(ApiServerContext context, ODataServerEndpoint endpoint, CancellationToken cancellationToken) {
      // Null means the mapped data file does not exist; query options are checked only after this
      // load or cache hit.
      var dataset = LoadEndpointDataset(context.ServerSpace, endpoint, cancellationToken);
      if (dataset == null)
         return await NotFoundAsync();

      if (!TryGetParams(context.AdaptedHttpRequest, out var skip, out var top, out var error))
         return error;

      var path = endpoint.Configuration.Definition.UrlPath?.TrimStart('/') ?? string.Empty;
      // For example, BaseUrlPath "sales" and UrlPath "/orders" give "/odata/sales/orders".
      var url = $"/odata/{context.EnvironmentSettings.BaseUrlPath}/{path}";
      return await ODataResultAsync(ODataWriter.JsonContentType, s => ODataWriter.WriteDataset(s, dataset, skip, top, url));
   }

    /// <summary>
    /// The comparison is ordinal, so "$Skip" or "$TOP" count as unsupported and lead to 501.
    /// </summary>
    private static readonly HashSet<string> SupportedOptions = new(StringComparer.Ordinal) { "$skip", "$top" };

    /// <summary>
    /// An absent key succeeds with the default. A present value must parse as an int that is 0 or
    /// more; "-1", "abc" or repeated values such as "5,10" (StringValues joins them with commas)
    /// reset the value to the default and return false with a message.
    /// </summary>
    internal static bool TryGetIntQueryOption(IReadOnlyDictionary<string, StringValues> query, string key, int defaultValue, out int value, out string? errorMessage) {
       errorMessage = null;
       if (!query.TryGetValue(key, out var values)) {
          value = defaultValue;
          return true;
       }
       if (int.TryParse(values.ToString(), out value) && value >= 0)
          return true;
       value = defaultValue;
       errorMessage = $"Invalid value for '{key}': must be a non-negative integer";
       return false;
    }

    private static bool TryGetParams(IAdaptedHttpRequest request, out int skip, out int top, [NotNullWhen(false)] out IApiServerActionResult? error) {
       skip = 0;
       // With $top absent, int.MaxValue acts as no limit.
       top = int.MaxValue;
       error = null;
       var query = request.Query.GetDictionary();
       // Only keys starting with '$' are checked; this runs first, so an unsupported option takes
       // precedence over a bad $skip.
       var unsupportedKey = query.Keys.FirstOrDefault(k => k.StartsWith('$') && !SupportedOptions.Contains(k));
       if (unsupportedKey != null) {
          error = NotImplemented($"Query option '{unsupportedKey}' is not supported");
          return false;
       }
       if (!TryGetIntQueryOption(query, "$skip", 0, out skip, out var skipError)) {
          error = BadRequest(skipError!);
          return false;
       }
       if (!TryGetIntQueryOption(query, "$top", int.MaxValue, out top, out var topError)) {
          error = BadRequest(topError!);
          return false;
       }
       return true;
    }

    public Task<IApiServerActionResult> HandleMetadataAsync(ApiServerContext context, CancellationToken cancellationToken) {
      var metadataList = GetEnabledEndpointsOrdered(context)
         .Select(endpoint => new ODataAssetMetadata(
            endpoint.Configuration.Definition.EndpointName,
            "",
            [.. endpoint.Configuration.Columns.Select(c => new ODataColumnInfo(
               ODataWriter.SanitizeIdentifier(c.Name),
               ODataValueConverter.ParseType(c.Type)
            ))]
         ))
         .ToList();
      return ODataResultAsync(ODataWriter.XmlContentType, s => ODataWriter.WriteMetadata(s, metadataList));
    }

    public Task<IApiServerActionResult> HandleServiceDocumentAsync(ApiServerContext context, CancellationToken cancellationToken) {
      var request = context.AdaptedHttpRequest;
      var serviceRoot = $"{request.Scheme}://{request.HostString}/";
      var baseUrl = context.EnvironmentSettings.BaseUrlPath;
      var entries = GetEnabledEndpointsOrdered(context)
         .Select(e => {
            var path = e.Configuration.Definition.UrlPath?.TrimStart('/') ?? string.Empty;
            return (name: e.Configuration.Definition.EndpointName, url: $"odata/{baseUrl}/{path}");
         });
      return ODataResultAsync(ODataWriter.JsonContentType, s => ODataWriter.WriteServiceDocument(s, serviceRoot, entries));
   }

    /// <summary>
    /// The case-insensitive invariant sort gives the metadata and the service document the same
    /// endpoint order.
    /// </summary>
    private static IEnumerable<ODataServerEndpoint> GetEnabledEndpointsOrdered(ApiServerContext context) =>
      context.ODataEndpointsCollection.Items
         .Where(e => e.IsEnabled)
         .OrderBy(e => e.Configuration.Definition.EndpointName, StringComparer.InvariantCultureIgnoreCase);

    private static Task<ErrorActionResult> NotFoundAsync() =>
      Task.FromResult(new ErrorActionResult(
         new ApiServerConfigurationErrorResponseData("NOTFOUND", "OData endpoint dataset not found"), 404, new Dictionary<string, string>()));

    private static Task<IApiServerActionResult> ODataResultAsync(string contentType, Action<Stream> write) {
      // ToArray copies the bytes before the stream is disposed at the end of the method.
      using var stream = new MemoryStream();
      write(stream);
      IApiServerActionResult result = new OData.ODataActionResult(stream.ToArray(), contentType);
      return Task.FromResult(result);
    }

    private ODataDatasetResult LoadEndpointDataset(IServerSpace space, ODataServerEndpoint endpoint, CancellationToken token) {
      var fields = LoadDatasetFields(space, endpoint.Configuration.DataFilePath, token);
      if (fields == null) return null;

      var configuration = endpoint.Configuration;
      // ToDictionary throws on duplicate column names; a field with no configured column gets the
      // default from GetValueOrDefault.
      var typesByName = configuration.Columns.ToDictionary(c => c.Name, c => ODataValueConverter.ParseType(c.Type));
      var types = fields.Select(f => typesByName.GetValueOrDefault(f.Name)).ToArray();
      return new ODataDatasetResult(configuration.Definition.EndpointName, fields, types);
    }

    public Field[] LoadDatasetFields(IServerSpace space, string dataFilePath, CancellationToken token) {
      var physicalPath = _filePathMapper.Map(space.SpaceSettings.PublicFolder, dataFilePath);
      var fi = new FileInfo(physicalPath);
      if (!fi.Exists) return null;

      // cache lookup: keyed by physical path, validated by last-write-time + size
      if (_datasetCache.TryGetValue(physicalPath, out CachedDataset cached)
          && cached.LastWriteUtc == fi.LastWriteTimeUtc && cached.Length == fi.Length) {
         // A hit returns the cached array instance itself, which is shared by every request that
         // hits this entry.
         return cached.Fields;
      }

      var fields = ReadDatasetFields(physicalPath, token);
      // Set replaces any stale entry for the same path; Size must be given because a cache with a
      // SizeLimit rejects entries without one.
      _datasetCache.Set(physicalPath, new CachedDataset(fi.LastWriteTimeUtc, fi.Length, fields),
         new MemoryCacheEntryOptions {
            Size = 1,
            SlidingExpiration = DatasetCacheSliding,
            AbsoluteExpirationRelativeToNow = DatasetCacheAbsolute
         });

      return fields;
    }

    private static Field[] ReadDatasetFields(string physicalPath, CancellationToken token) {
      var hibcResult = HIBCDeserializer.CreateForNotEncodedDataset().ReadFromFile(physicalPath, token);
      return hibcResult.ToDataFields();
    }

    /// <summary>
    /// Uses the same "BADREQUEST" code as BadRequest, but with status 501.
    /// </summary>
    private static ErrorActionResult NotImplemented(string message) => new(
      new ApiServerConfigurationErrorResponseData("BADREQUEST", message), 501, new Dictionary<string, string>());

    private static ErrorActionResult BadRequest(string message) => new(
      new ApiServerConfigurationErrorResponseData("BADREQUEST", message), 400, new Dictionary<string, string>());
}
