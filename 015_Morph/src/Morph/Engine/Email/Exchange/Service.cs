/*
 * Resolves a backslash-separated folder path to an Exchange folder id by walking down from a
 * starting folder one path segment at a time. The path is split into names, and an F# array fold
 * feeds each name, with the id found so far, to DescendFolder, whose result becomes the parent for
 * the next name. Cancellation is checked before each server search. A segment with no matching
 * child ends the walk with an exception.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.Engine.Email.Exchange
{
    static class Service
    {
        internal static FolderId AscendDescendFolders(ExchangeService service, FolderId parentFolderId, CancellationToken token, string folderPath)
        {
            // Pre-validate the parameters.
            if (service == null)
            {

                throw new ArgumentNullException("service");
            }
            if (folderPath == null)
            {

                throw new ArgumentNullException("folderPath");
            }
            if (folderPath.Length == 0)
            {

                throw new ArgumentException("Cannot call ascendDescendFolders where folderPath is an zero-length string.", "folderPath");
            }
            // The verbatim string is the regex for one literal backslash, so "Inbox\Reports"
            // splits into "Inbox" and "Reports".
            var separatorPattern = @"\\";
            string[] namesInPath = Regex.Split(folderPath, separatorPattern);
            // The fold seeds with parentFolderId: for "A\B", Invoke(parent, "A") returns A's id,
            // then Invoke(A's id, "B") returns the final id.
            FolderId fldrId = ArrayModule.Fold<string, FolderId>(new DescendFolder(service, token, folderPath), parentFolderId, namesInPath);

            return fldrId;
        }
        /// <summary>
        /// The fold's step function; the captured path is kept only for the error message.
        /// </summary>
        [Serializable]
        internal sealed class DescendFolder : OptimizedClosures.FSharpFunc<Microsoft.Exchange.WebServices.Data.FolderId, String, Microsoft.Exchange.WebServices.Data.FolderId>
        {
            public Microsoft.Exchange.WebServices.Data.ExchangeService service;

            public System.Threading.CancellationToken token;

            public string folderPath;

            [System.Diagnostics.DebuggerNonUserCode()]
            internal DescendFolder(Microsoft.Exchange.WebServices.Data.ExchangeService service, System.Threading.CancellationToken token, string folderPath)
            {
                this.service = service;

                this.token = token;

                this.folderPath = folderPath;
            }

            public override Microsoft.Exchange.WebServices.Data.FolderId Invoke(Microsoft.Exchange.WebServices.Data.FolderId pId, String name)
            {
                // Checked per segment, so a cancelled token stops the walk between server round
                // trips.
                this.token.ThrowIfCancellationRequested();
                var searchText = @"are";
                var replacementText = @"~";
                var n = name;

                var searchFilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(Microsoft.Exchange.WebServices.Data.FolderSchema.DisplayName, n);

                // The view returns at most one folder, while TotalCount still reports every child
                // whose display name matches exactly.
                var findFolderResults = this.service.FindFolders(pId, searchFilter,
                    new Microsoft.Exchange.WebServices.Data.FolderView(1));
                if (findFolderResults.TotalCount == 0)
                {
                    var errPrefix = @"no such folder found with name """;
                    var errSuffix = @"""";
                    var errMsg = errPrefix + this.folderPath + errSuffix;
                    // The message quotes the full folderPath, not the segment that failed.
                    throw new System.Exception(errMsg);
                }
                var folder = findFolderResults.Folders[0];

                return folder.Id;
            }
        }
    }
}
