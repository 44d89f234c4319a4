/*
 * Applies a given OutgoingSslSettings value, with nothing returned to the caller.
 */
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.OutgoingSsl;

public interface IOutgoingSslConfigurationApplier
{
    void Apply(OutgoingSslSettings outgoingSslSettings);
}
