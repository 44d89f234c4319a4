/*
 * Carries the data for an email sent when password sign-in to a space is blocked for an address.
 */
using System;
using System.Net;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.EmailModels
{
    [Serializable]
    public sealed class SignInByPasswordForSpaceBlockedModel : EmailModelBase
    {
        // ReSharper disable InconsistentNaming

        internal string spaceName;
        internal IPAddress ipAddress;
        internal string initiatorType;
        internal TimeSpan blockDuration;
        /// <summary>
        /// The block's length and its end time are kept as separate fields.
        /// </summary>
        internal DateTimeOffset blockEnd;

        // ReSharper restore InconsistentNaming
    }
}
