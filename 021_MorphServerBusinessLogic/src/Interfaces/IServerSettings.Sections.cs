using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The settings sections whose types stand in the server F# logic.
    /// </summary>
    public partial interface IServerSettings
    {
        EmailSendingSettings EmailSendingSettings { get; }

        UserHomePageSettings UserHomePageSettings { get; }
    }
}
