/*
 * Carries the data for an email warning that a license is about to expire, as internal fields
 * filled elsewhere.
 */
using System;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.EmailModels
{
    [Serializable]
    public sealed partial class LicenseExpiringEmailModel : EmailModelBase
    {
        // ReSharper disable InconsistentNaming

        internal TimeSpan notificationTime;
        internal DateTime expiresOn;

        // ReSharper restore InconsistentNaming
    }
}
