/*
 * Exposes the outgoing SSL settings it currently holds as a read-only property.
 */
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.OutgoingSsl;

public interface IOutgoingSslConfigurationManager
{
    OutgoingSslSettings CurrentSslSettings { get; }
}
