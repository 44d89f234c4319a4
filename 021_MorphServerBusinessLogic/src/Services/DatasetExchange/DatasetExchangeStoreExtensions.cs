using System;
using System.Threading;
using System.Threading.Tasks;

using Morph.CSContracts.Util;

using Morph.DataDrivers.Hibc;

using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Convenience for exchange producers: exports a <see cref="Dataset"/> into a seekable scratch
/// stream, then stores those bytes.
/// </summary>
public static class DatasetExchangeStoreExtensions
{
	public static async Task<string> PutDatasetAsync(this IDatasetExchangeStore store, Dataset dataset, string spaceNameNormalized, TimeSpan ttl, CancellationToken token)
	{
		ArgumentNullException.ThrowIfNull(store);
		ArgumentNullException.ThrowIfNull(dataset);
		// Rough size estimate used to size the scratch storage.
		long estimate = (long)dataset.Length * (long)dataset.Width * 40L;
		await using var scratch = SeekableStreamStorage.CreateSeekableScratch(estimate, token);
		var export = new DatasetExportDriver(dataset);
		export.ExportToStream(scratch.Stream, token);
		// The length is captured before rewinding so the producer callback can report the exact
		// byte count. The rewind is required, or CopyToAsync would start at the end and copy
		// nothing.
		long totalBytes = scratch.Stream.Length;
		scratch.Stream.Position = 0;
		return await store.PutStreamAsync(
			async stream => { await scratch.Stream.CopyToAsync(stream, 81920, token).ConfigureAwait(false); return totalBytes; },
			spaceNameNormalized, ttl, token).ConfigureAwait(false);
	}
}
