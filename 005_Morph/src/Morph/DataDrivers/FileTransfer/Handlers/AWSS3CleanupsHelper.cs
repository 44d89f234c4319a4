/*
 * Tracks, for each pair of AWS access key ID and S3 bucket, whether a cleanup is running and when
 * one last finished, allowing one cleanup per pair every 24 hours. Callers ask CanPerformCleanup
 * first, mark the start with CleanupStarted, and record completion with CleanupExecuted, which
 * also clears the running flag. This state lives in static concurrent dictionaries shared across
 * the whole process.
 */
using System;
using System.Collections.Concurrent;

namespace Morph.DataDrivers.FileTransfer.Handlers;

public static class AWSS3CleanupsHelper
{
    private static TimeSpan TimeDifference = new TimeSpan(24, 0, 0);
    
    /// <summary>
    /// One static lock object shared by every caller of this helper.
    /// </summary>
    private static readonly object locker = new object();

    public static object Locker => locker;
    
    // [Access Key ID + Bucket Name] -> [DateTime - last time of Cleanup execution]
    private static ConcurrentDictionary<string, DateTime> cleanups = new ConcurrentDictionary<string, DateTime>();

    // [Access Key ID + Bucket Name] -> [boolean - if Cleanup execution in currently running]
    private static ConcurrentDictionary<string, bool> runningCleanups = new ConcurrentDictionary<string, bool>();

    public static void CleanupStarted(AWSS3CleanupContext cleanupContext)
    {
        if(cleanupContext == null) throw new ArgumentNullException(nameof(cleanupContext));
        
        runningCleanups.AddOrUpdate(cleanupContext.CompositeKey, (key) => true, (key, culRunning) => true);
    }
    
    public static bool CanPerformCleanup(AWSS3CleanupContext cleanupContext)
    {
        if(cleanupContext == null) throw new ArgumentNullException(nameof(cleanupContext));
        // A running cleanup blocks another one, and a pair that was never cleaned may run at once.
        // Otherwise at least 24 hours of UTC time must have passed since the last completion.
        if (runningCleanups.TryGetValue(cleanupContext.CompositeKey, out bool isRunning))
        {
            if(isRunning) return false;
        }
        
        if (!cleanups.TryGetValue(cleanupContext.CompositeKey, out DateTime lastCleanupTime)) return true;

        TimeSpan timePassed = DateTime.UtcNow - lastCleanupTime;

        return timePassed >= TimeDifference;
    }

    public static void CleanupExecuted(AWSS3CleanupContext cleanupContext)
    {
        cleanups.AddOrUpdate(cleanupContext.CompositeKey, (key) => DateTime.UtcNow, (key, val) => DateTime.UtcNow);
        runningCleanups.TryRemove(cleanupContext.CompositeKey, out _);
    }

    public class AWSS3CleanupContext
    {
        private readonly string awsAccessKeyId;
        private readonly string bucketName;
        private readonly string compositeKey;

        public AWSS3CleanupContext(string awsAccessKeyId, string bucketName)
        {
            if(string.IsNullOrWhiteSpace(awsAccessKeyId)) throw new ArgumentException($"'{nameof(awsAccessKeyId)}' cannot be null or whitespace.", nameof(awsAccessKeyId));
            if(string.IsNullOrWhiteSpace(bucketName)) throw new ArgumentException($"'{nameof(bucketName)}' cannot be null or whitespace.", nameof(bucketName));
            this.awsAccessKeyId = awsAccessKeyId;
            this.bucketName = bucketName;
            // The key is trimmed and upper-cased with the invariant culture, so "key" and "bucket"
            // give "KEY::BUCKET", and inputs that differ only in case share one entry.
            this.compositeKey = (AwsAccessKeyId + "::" + bucketName).Trim().ToUpperInvariant();
        }

        public string AwsAccessKeyId => awsAccessKeyId;

        public string BucketName => bucketName;

        public string CompositeKey => compositeKey;
    }
}
