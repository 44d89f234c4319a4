/*
 * Collects the failed parts of a SharePoint $batch response into one exception whose message lists
 * each error on its own line. The list passed in is kept as Errors for callers to inspect.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Morph.DataDrivers.SharePoint
{
    public sealed class SharePointBatchException : Exception
    {
        public SharePointBatchException(IReadOnlyList<SharePointBatchError> errors)
            : base(BuildMessage(errors))
        {
            Errors = errors;
        }

        public IReadOnlyList<SharePointBatchError> Errors { get; }

        private static string BuildMessage(IReadOnlyList<SharePointBatchError> errors)
        {
            var sb = new StringBuilder();
            // Example: two errors give "SharePoint $batch returned 2 errors:", one gives "…1
            // error:".
            sb.Append($"SharePoint $batch returned {errors.Count}" + (errors.Count != 1 ? " errors" : " error") + ":");
            foreach (var e in errors)
            {
                sb.AppendLine();
                sb.Append("- ");
                if (!string.IsNullOrWhiteSpace(e.ContentId))
                    sb.Append($"[{e.ContentId}] ");
                // A non-blank Message wins; otherwise the status code and reason appear, e.g. "-
                // [3] 404 Not Found".
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    sb.Append(e.Message);
                }
                else
                {
                    sb.Append(e.StatusCode);
                    if (!string.IsNullOrWhiteSpace(e.Reason))
                    {
                        sb.Append(' ');
                        sb.Append(e.Reason);
                    }
                }
            }
            return sb.ToString();
        }

        public sealed record SharePointBatchError(int StatusCode, string Reason, string ContentId, string Message);
    }
}
