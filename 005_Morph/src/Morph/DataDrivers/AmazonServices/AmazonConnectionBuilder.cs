/*
 * Builds AWS SDK clients for S3 and STS from an S3-compatible connector's settings, chooses the
 * region those clients use, and checks that the connection works. GetCredentials picks basic or
 * session credentials. SetConfig applies the endpoint, region, proxy, retry and timeout settings
 * to any ClientConfig, and both builders call these two helpers before constructing their client.
 * ResolveBucketRegionAsync produces a RegionEndpoint from a custom ServiceUrl, an explicit Region,
 * or a bucket lookup, in that order of precedence. TestConnection makes an STS GetCallerIdentity
 * call, limited to 15 seconds, to verify credentials and endpoint.
 */
using static Morph.DataDrivers.AmazonServices.AmazonErrorMessages;
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.SecurityToken;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.AmazonServices.Models;

namespace Morph.DataDrivers.AmazonServices;

public static class AmazonConnectionBuilder
{
    private static AWSCredentials GetCredentials(AmazonS3CompatibleDataConnector connectorData)
    {
        if (connectorData == null) throw new ArgumentNullException(nameof(connectorData));
        
        // Session credentials are used only when UseSessionToken is set; otherwise any
        // SessionToken value is ignored.
        if (!connectorData.UseSessionToken)
            return new BasicAWSCredentials(connectorData.AccessKeyId, connectorData.SecretAccessKey); 
        
        return new SessionAWSCredentials(connectorData.AccessKeyId, connectorData.SecretAccessKey, connectorData.SessionToken);
    }
    
    public static async Task<RegionEndpoint> ResolveBucketRegionAsync(AmazonS3CompatibleDataConnector connector, string bucketName, CancellationToken cancellationToken)
    {
        if (connector == null) throw new ArgumentNullException(nameof(connector));
        
        StringUtil.EnsureNonEmptyStringArgument(bucketName, nameof(bucketName));

        // The auto-detect flag only makes sense for real AWS endpoints,
        // so ServiceUrl takes precedence here.
        bool isS3CompatibleStorage = !string.IsNullOrWhiteSpace(connector.ServiceUrl);

        // With a custom ServiceUrl the region only matters for signing, and AutoDetectRegion is
        // ignored; a blank Region falls back to us-east-1, while Region "eu-west-1" yields the
        // eu-west-1 endpoint.
        if (isS3CompatibleStorage)
            return string.IsNullOrWhiteSpace(connector.Region) ? RegionEndpoint.USEast1 : RegionEndpoint.GetBySystemName(connector.Region);

        if (!connector.AutoDetectRegion)
        {
            // On plain AWS without auto-detection a region is mandatory: a blank Region throws
            // instead of defaulting to us-east-1.
            if (string.IsNullOrWhiteSpace(connector.Region))
                throw new InvalidOperationException(SMessageRegionNotSelected);
            return RegionEndpoint.GetBySystemName(connector.Region);
        }

        try
        {
            return await BucketRegionResolver.ResolveAwsBucketRegionAsync(bucketName, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation passes through the filter unchanged, so callers can tell it apart from
            // failure; any other lookup error is wrapped with a message naming the bucket and
            // keeps the original as its inner exception.
            throw new Exception(SMessageCantDetermineRegion(bucketName), ex);
        }
    }
    
    public static string GetSmptEndpointFromRegion(AmazonRegion regionEndpoint)
    {
        var smtpEndpoint = "email-smtp.";

        // The region is resolved by its system name and rebuilt into a host name, e.g. "eu-west-1"
        // gives "email-smtp.eu-west-1.amazonaws.com".
        var regionMetaInfo = RegionEndpoint.GetBySystemName(regionEndpoint.SystemName);
        
        return smtpEndpoint + regionMetaInfo.SystemName + ".amazonaws.com";
    }

    private static void SetConfig(ClientConfig clientConfig, RegionEndpoint? regionEndpoint, AmazonS3CompatibleDataConnector connectorData, int? maxErrors, TimeSpan? timeout)
    {
        // A custom ServiceUrl, with trailing slashes trimmed, replaces the regional endpoint;
        // without one, only RegionEndpoint is set, and it may be null.
        if (!string.IsNullOrWhiteSpace(connectorData.ServiceUrl))
        {
            // ReSharper disable once PossibleNullReferenceException
            clientConfig.ServiceURL = connectorData.ServiceUrl.TrimEnd('/');
            // The signing region for a custom endpoint is chosen in this order: the connector's
            // Region, then the passed endpoint, then us-east-1.
            clientConfig.AuthenticationRegion = string.IsNullOrWhiteSpace(connectorData.Region) ? (regionEndpoint?.SystemName ?? RegionEndpoint.USEast1.SystemName) : connectorData.Region;
        }
        else
        {
            // ReSharper disable once PossibleInvalidOperationException
            clientConfig.RegionEndpoint = regionEndpoint;
        }
        
        if (connectorData.UseProxy)
        {
            clientConfig.ProxyPort = connectorData.ProxyPort;
            clientConfig.ProxyHost = StringUtil.NullToEmptyString(connectorData.ProxyHost).Trim();
            // The proxy host is trimmed, and a null host becomes empty; proxy credentials are
            // attached only when the login or password is non-blank.
            if (!string.IsNullOrWhiteSpace(connectorData.ProxyLogin) || !string.IsNullOrWhiteSpace(connectorData.ProxyPassword))
                clientConfig.ProxyCredentials = new System.Net.NetworkCredential(connectorData.ProxyLogin, connectorData.ProxyPassword);
        }

        // A null maxErrors or timeout leaves the SDK's default retry count or timeout in place.
        if (maxErrors.HasValue)
            clientConfig.MaxErrorRetry = maxErrors.Value;

        if (timeout.HasValue)
            clientConfig.Timeout = timeout.Value;
    }
    
    public static AmazonSecurityTokenServiceClient BuildAmazonSecurityTokenServiceClient(AmazonS3CompatibleDataConnector amazonS3CompatibleDataConnector,  int? maxErrors = null, TimeSpan? timeout = null)
    {
        var credentials = GetCredentials(amazonS3CompatibleDataConnector);
        
        var clientConfig = new AmazonSecurityTokenServiceConfig();
        
        // The STS client always passes us-east-1; with a custom ServiceUrl and no Region, that
        // value becomes the signing region.
        SetConfig(clientConfig, RegionEndpoint.USEast1, amazonS3CompatibleDataConnector, maxErrors, timeout);

        // With a proxy configured, the SDK builds a fresh HTTP client for this config instead of
        // reusing a cached one.
        if (amazonS3CompatibleDataConnector.UseProxy)
            clientConfig.CacheHttpClient = false;
        
        return new AmazonSecurityTokenServiceClient(credentials, clientConfig);
    }
    
    public static AmazonS3Client BuildClient(AmazonS3CompatibleDataConnector amazonS3CompatibleDataConnector, RegionEndpoint region, CancellationToken cancellationToken)
    {
        var credentials = GetCredentials(amazonS3CompatibleDataConnector);

        // ForcePathStyle puts the bucket name in the URL path rather than in the host name, as the
        // connector's ForcePathStyleUrls option requests.
        var clientConfig = new AmazonS3Config
        {
            ForcePathStyle = amazonS3CompatibleDataConnector.ForcePathStyleUrls
        };

        SetConfig(clientConfig, region, amazonS3CompatibleDataConnector, null, null);
        
        return new AmazonS3Client(credentials, clientConfig);
    }

    public static AmazonS3Client BuildClientWithDefaultRegion(AmazonS3CompatibleDataConnector amazonS3CompatibleDataConnector, CancellationToken cancellationToken)
    {
        // Uses us-east-1 as the region, which SetConfig applies as the endpoint, or as the signing
        // fallback when a ServiceUrl is set.
        return BuildClient(amazonS3CompatibleDataConnector, RegionEndpoint.USEast1, cancellationToken);
    }

    public static async Task TestConnection(AmazonS3CompatibleDataConnector connector, CancellationToken cancellationToken)
    {
        if (connector == null) throw new ArgumentNullException(nameof(connector));
        
        // The linked source cancels when the caller cancels or after 15 seconds; the client itself
        // is also capped at one retry and a 15-second timeout.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(TimeSpan.FromSeconds(15));

        using var client = BuildAmazonSecurityTokenServiceClient(connector, 1, TimeSpan.FromSeconds(15));
        
        try
        {
            await client.GetCallerIdentityAsync(new Amazon.SecurityToken.Model.GetCallerIdentityRequest(), cts.Token);
            return;
        }
        catch (AmazonSecurityTokenServiceException)
        {
            // An STS service error means the credentials or endpoint were rejected; the original
            // exception is not attached.
            throw new Exception(SMessageInvalidCredentialsOrEndpoint);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // This is reported as a timeout only when the 15-second limit fired and the caller's
            // own token was not cancelled; a cancellation by the caller propagates unchanged.
            throw new Exception(SMessageConnectionTimeout);
        }
        catch (AmazonServiceException ex)
        {
            // Other service errors surface only when their inner exception is a WebException,
            // rethrown with that exception's message.
            if (ex.InnerException is System.Net.WebException webEx)
                throw new Exception(webEx.Message, webEx);
        }
    }
}
