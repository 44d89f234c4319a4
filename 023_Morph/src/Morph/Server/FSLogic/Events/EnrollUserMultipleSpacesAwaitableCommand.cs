using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// The command that enrols a new user into the spaces named (<see cref="EnrollUserMultipleSpaces"/>) on the
    /// event bus, run by the role assignments handler; its result is how many spaces the user was enrolled into
    /// (what EnrollUserIntoMultipleSpacesAsync gives); its sender awaits it for completion alone.
    /// </summary>
    [Serializable]
    public sealed class EnrollUserMultipleSpacesAwaitableCommand : AwaitableRequest<int, EnrollUserMultipleSpaces>
    {
        public EnrollUserMultipleSpacesAwaitableCommand(InitiatorContext initiatorContext, EnrollUserMultipleSpaces request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
