using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.ActionsJournal
{
    public static class ComputationResultCodeSerializer
    {
        /// <summary>
        /// The result code the journal keeps for a computation result (the codes its filters look
        /// for) and the errors of a failure (none for the other results).
        /// </summary>
        public static (string, MorphError[]) GetResultCodeAndData(ComputationResult result) => result switch
        {
            ComputationResult.Success => ("Success", Array.Empty<MorphError>()),
            ComputationResult.Failure failure => ("Failure", failure.errors ?? Array.Empty<MorphError>()),
            _ when result.IsCanceled => ("Canceled.By_User", Array.Empty<MorphError>()),
            _ => ("TimedOut", Array.Empty<MorphError>())
        };
    }
}
