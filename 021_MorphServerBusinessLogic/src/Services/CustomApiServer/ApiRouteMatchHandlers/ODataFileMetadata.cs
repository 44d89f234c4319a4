/*
 * Pairs dataset file metadata with the file's UTC last-write time.
 */
using Morph.DataDrivers.Hibc;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed record ODataFileMetadata(DatasetFileMetadata DatasetMeta, DateTime FileLastWriteUtc);
