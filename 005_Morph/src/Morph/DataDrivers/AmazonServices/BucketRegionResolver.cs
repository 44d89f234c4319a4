/*
 * Resolves which AWS region hosts a named S3 bucket. ResolveAwsBucketRegionAsync sends a HEAD
 * request for the bucket to the global endpoint through one shared HttpClient and reads the
 * x-amz-bucket-region header from the reply. It maps legacy header values with NormalizeRegion and
 * returns the matching RegionEndpoint, throwing when no usable header comes back.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Amazon;

namespace Morph.DataDrivers.AmazonServices
{
    public static class BucketRegionResolver
    {
        private const string BucketRegionHeader = "x-amz-bucket-region";

        /// <summary>
        /// Shared by every call. Redirects stay off so the header is read from the global
        /// endpoint's own reply, and pooled connections are replaced after ten minutes.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            PooledConnectionLifetime = TimeSpan.FromMinutes(10)
        });

        public static async Task<RegionEndpoint> ResolveAwsBucketRegionAsync(string bucketName, CancellationToken cancellationToken)
        {
            var region = await GetBucketRegionHeaderAsync(bucketName, cancellationToken);
            // Reached both for a blank bucket name and for a reply without the header, since
            // GetBucketRegionHeaderAsync returns null in each case.
            if (string.IsNullOrWhiteSpace(region))
            {
                throw new Exception($"Couldn't resolve region for bucket '{bucketName}': no '{BucketRegionHeader}' header received. Verify that you have specified correct bucket name and then pick a bucket region manually.");
            }
            return RegionEndpoint.GetBySystemName(NormalizeRegion(region));
        }

        private static async Task<string> GetBucketRegionHeaderAsync(string bucketName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(bucketName))
                return null;

            // The bucket name becomes the path on the storage service endpoint, escaped so it cannot add a path or query.
            var url = new Uri("https://s3.amazonaws.com/" + Uri.EscapeDataString(bucketName));
            using var req = new HttpRequestMessage(HttpMethod.Head, url);
            // The status code is never checked, so the header still counts when it arrives on an
            // error reply.
            using var resp = await Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            if (resp.Headers.TryGetValues(BucketRegionHeader, out var values))
                return values.FirstOrDefault();

            return null;
        }


        private static string NormalizeRegion(string region)
        {
            if (string.IsNullOrWhiteSpace(region)) return null;
            region = region.Trim();
            // Legacy values are mapped: "EU" becomes eu-west-1 and "NotFound" becomes us-east-1.
            // For example, " eu " trims to "eu" and yields eu-west-1.
            if (string.Equals(region, "EU", StringComparison.OrdinalIgnoreCase))
                return RegionEndpoint.EUWest1.SystemName;
            if (string.Equals(region, "NotFound", StringComparison.OrdinalIgnoreCase))
                return RegionEndpoint.USEast1.SystemName;
            return region;
        }
    }
}
