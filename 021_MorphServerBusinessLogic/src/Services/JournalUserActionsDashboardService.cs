using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Journal;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Builds the list of active user sessions from the session service: the user a session signed in
    /// as, the space it is restricted to (a space password session), and the spaces its permissions
    /// reach; oldest session first.
    /// </summary>
    public class JournalUserActionsDashboardService : IJournalUserActionsDashboardService
    {
        private readonly IUserSessionService _userSessionService;
        private readonly ISpacesService _spacesService;

        public JournalUserActionsDashboardService(IUserSessionService userSessionService, ISpacesService spacesService)
        {
            _userSessionService = userSessionService;
            _spacesService = spacesService;
        }

        public ActiveSessionWithAllowedSpaces[] GetActiveUserSessions(FSharpOption<string> spaceName)
        {
            var sessions = _userSessionService.GetAllActive()
                .OrderBy(x => x.IssuedOn)
                .Select(session => new ActiveSessionWithAllowedSpaces(
                    session,
                    userNameOf(session.UserProtoContext.InitiatorAuthentication),
                    session.UserProtoContext.InitiatorAuthentication is InitiatorAuthentication.SpacePassword spacePassword
                        ? FSharpOption<string>.Some(spacePassword._spaceName)
                        : null,
                    _spacesService.Spaces
                        .Where(space => session.Permissions.TryGetForSpaceOption(space) != null)
                        .Select(space => space.Name)
                        .ToArray()));
            return spaceName == null
                ? sessions.ToArray()
                : sessions.Where(x => x.AllowedSpacesHashSet.Contains(spaceName.Value)).ToArray();
        }

        // The name the user signed in with, where the sign-in has one.
        private static FSharpOption<string> userNameOf(InitiatorAuthentication authentication) => authentication switch
        {
            InitiatorAuthentication.UserPassword user => FSharpOption<string>.Some(user._userName),
            InitiatorAuthentication.WindowsIdentity windows => FSharpOption<string>.Some(windows._windowsIdentity),
            InitiatorAuthentication.ExternalIdentity external => FSharpOption<string>.Some(external._fqn),
            InitiatorAuthentication.RescueLogin rescue => FSharpOption<string>.Some(rescue._fqn),
            _ => null
        };
    }
}
