using System;


namespace Morph.Server.FSLogic.Models.EmailModels
{
    /// <summary>
    /// A test mail only needs the server time to prove delivery.
    /// </summary>
    [Serializable]
    public sealed partial class TestMailOneEmailModel : EmailModelBase
    {
        // ReSharper disable InconsistentNaming

        internal DateTime serverTime;

        // ReSharper restore InconsistentNaming
    }
}
