using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Microsoft.FSharp.Core;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Boards.Issues
{
    /// <summary>
    /// C#-side contract for the F# IssuesService singleton.
    /// Defined on both sides to avoid F#→C# task conversion issues.
    /// </summary>
    public interface IIssuesServiceShim
    {
        /// <summary>
        /// Returns no result, unlike the other four members (a RetrievalResult). Optional
        /// arguments use FSharpOption, so callers pass None, not null, when absent.
        /// </summary>
        Task RaiseIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            RaiseIssueAction action, ParameterCollection parameters, CancellationToken token);
        /// <summary>
        /// Each member takes the command object for its operation plus the shared parameter
        /// collection and a token for cancelling the call.
        /// </summary>
        Task<RetrievalResult> ListBoardsAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandListBoards action, ParameterCollection parameters, CancellationToken token);
        Task<RetrievalResult> ListIssuesAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandListIssues action, ParameterCollection parameters, CancellationToken token);
        Task<RetrievalResult> UpdateIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandUpdateIssue action, ParameterCollection parameters, CancellationToken token);
        Task<RetrievalResult> ArchiveIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            IssueCommandArchiveIssue action, ParameterCollection parameters, CancellationToken token);
    }
}
