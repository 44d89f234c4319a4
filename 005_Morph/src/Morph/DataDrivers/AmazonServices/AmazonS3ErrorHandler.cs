/*
 * Converts exceptions from S3 operations into FileTransferException, replacing known failures with
 * a hint message. ToFileTransferException tries the rules in list order and uses the first one
 * that matches. When none match, it wraps the original exception with the caller's fallback
 * message. A rule inspects the flattened exception chain and matches when its status code, any of
 * its S3 error codes, or any of its message fragments hits.
 */
using Amazon.S3;
using Morph.DataDrivers.FileTransfer.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Morph.DataDrivers.AmazonServices
{
    public static class AmazonS3ErrorHandler
    {
        /// <summary>
        /// The first matching rule wins. A rule's criteria are combined with OR, so the first rule
        /// matches any AmazonS3Exception with status 301 even when its error code is not
        /// PermanentRedirect.
        /// </summary>
        private static readonly IReadOnlyList<S3ErrorRule> _exceptionFilters = new List<S3ErrorRule>
        {
            new(
                Message: "Amazon API error: an endpoint discovered from a bucket doesn't respond, check DNS and proxy settings.",
                StatusCode: HttpStatusCode.Moved,
                MessageFragments: new[] { "An error or network issue occurred while querying the Amazon API." },
                ErrorCodes: new[] { "PermanentRedirect" }
            ),
            new(
                Message: "Storage is organized to use path-style URLs. Enable “Path-style URLs” option.",
                MessageFragments: new[] { "The specified bucket is not valid." },
                ErrorCodes: new[] { "IllegalLocationConstraintException" }
            )
        };

        public static FileTransferException ToFileTransferException(Exception exception, string fallbackMessage)
        {
            ArgumentNullException.ThrowIfNull(exception);

            // A matched rule's message replaces the original, and the original exception is not
            // kept as the inner exception.
            if (TryMatch(exception, out var filter))
                return new FileTransferException(filter.Message);

            return new FileTransferException(fallbackMessage, exception);
        }

        private static bool TryMatch(Exception exception, out S3ErrorRule? filter)
        {
            filter = _exceptionFilters.FirstOrDefault(f => f.Matches(exception));
            return filter is not null;
        }

        private static IEnumerable<Exception> GetFlattenedExceptions(Exception exception)
        {
            // Each inner exception of an aggregate is expanded recursively; the aggregate itself
            // is not yielded, so its own message is never tested against the fragments.
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.Flatten().InnerExceptions)
                foreach (var nested in GetFlattenedExceptions(inner))
                    yield return nested;

                yield break;
            }

            // Yields the exception and each InnerException down the chain; an AggregateException
            // met here as an inner exception is yielded itself but not expanded.
            for (var current = exception; current is not null; current = current.InnerException)
                yield return current;
        }

        private sealed record S3ErrorRule(
            string Message,
            HttpStatusCode? StatusCode = null,
            string[]? ErrorCodes = null,
            string[]? MessageFragments = null)
        {
            public bool Matches(Exception exception)
            {
                // The chain is materialized once because it is searched up to three times below.
                var exceptions = GetFlattenedExceptions(exception).ToArray();
                var s3Exceptions = exceptions.OfType<AmazonS3Exception>().ToArray();

                if (StatusCode.HasValue && s3Exceptions.Any(s3Exception => s3Exception.StatusCode == StatusCode.Value))
                    return true;

                // Error codes are compared case-insensitively, and a null ErrorCode never matches.
                if (ErrorCodes is { Length: > 0 }
                    && s3Exceptions.Any(s3Exception => ErrorCodes.Any(code => string.Equals(code, s3Exception.ErrorCode, StringComparison.OrdinalIgnoreCase))))
                    return true;

                // Fragments are checked against every exception in the chain, not only S3 ones,
                // case-insensitively; a null Message compares as false.
                if (MessageFragments is { Length: > 0 }
                    && exceptions.Any(current => MessageFragments.Any(fragment => current.Message?.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0)))
                    return true;

                return false;
            }
        }
    }
}
