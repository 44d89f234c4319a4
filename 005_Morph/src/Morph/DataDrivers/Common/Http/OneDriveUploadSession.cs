using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Common.Http
{
	/// <summary>
	/// A resumable upload session of the Graph drive API: the stream goes to the session's upload URL
	/// in ranges (PUT with Content-Range), and a DELETE on the URL cancels the session. The upload URL
	/// carries its own authorization, so the plain client sends no token.
	/// </summary>
	public sealed class OneDriveUploadSession
	{
		/// <summary>
		/// Ten times 320 KiB: the service takes ranges in multiples of 327680 bytes.
		/// </summary>
		private const int ChunkSize = 10 * 327680;

		private readonly string uploadUrl;
		private readonly HttpClient client;

		public OneDriveUploadSession(string uploadUrl, HttpClient client)
		{
			this.uploadUrl = uploadUrl ?? throw new ArgumentNullException(nameof(uploadUrl));
			this.client = client ?? throw new ArgumentNullException(nameof(client));
		}

		/// <summary>
		/// Sends the stream from its current position to its end, one range after another; a stream
		/// that cannot tell its length sends "*" as the total.
		/// </summary>
		public async Task UploadStream(Stream stream, CancellationToken cancellationToken)
		{
			long? total = stream.CanSeek ? stream.Length - stream.Position : null;
			var buffer = new byte[ChunkSize];
			long offset = 0;
			while (true)
			{
				var read = 0;
				while (read < ChunkSize)
				{
					var n = await stream.ReadAsync(buffer, read, ChunkSize - read, cancellationToken);
					if (n == 0)
						break;
					read += n;
				}
				if (read == 0)
					break;

				using (var content = new ByteArrayContent(buffer, 0, read))
				{
					content.Headers.ContentLength = read;
					content.Headers.ContentRange = total.HasValue
						? new ContentRangeHeaderValue(offset, offset + read - 1, total.Value)
						: new ContentRangeHeaderValue(offset, offset + read - 1);
					using (var response = await client.PutAsync(uploadUrl, content, cancellationToken))
						response.EnsureSuccessStatusCode();
				}
				offset += read;
				if (read < ChunkSize)
					break;
			}
		}

		/// <summary>
		/// Cancels the session, so that the service drops the ranges already sent.
		/// </summary>
		public async Task CleanupAsync()
		{
			using (var response = await client.DeleteAsync(uploadUrl))
			{
			}
		}
	}
}
