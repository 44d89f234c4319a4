using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.Dto.V1.Owners;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

/// <summary>
/// Builds wire DTOs for owner references and user states.
/// </summary>
public static class OwnerRefDtoBuilder
{
    /// <summary>
    /// Maps a resolved owner view to its wire DTO, or <c>null</c> when unassigned. An unmapped
    /// <see cref="OwnerUserState"/> case throws so new F# cases fail loudly instead of silently
    /// producing a wrong value.
    /// </summary>
    /// <param name="view">Resolved owner view.</param>
    /// <returns>Wire DTO, or <c>null</c>.</returns>
    public static OwnerRefDto? ToDto(FSharpOption<OwnerView> view)
    {
        if (OptionExt.IsNone(view))
        {
            return null;
        }

        // Only the user ID and display name are taken from the owner; the live user state comes
        // from the view itself.
        OwnerRef owner = view.Value.Owner;

        return new OwnerRefDto
        {
            UserId = owner.UserId.AsString(),
            DisplayName = owner.DisplayName,
            UserState = ToDto(view.Value.State)
        };
    }

    private static OwnerUserStateDto ToDto(OwnerUserState state)
    {
        // Matches on the Presented state's tag rather than on the state object itself.
        return state.Presented.Tag switch
        {
            OwnerUserState.Tags.Active => OwnerUserStateDto.Active,
            OwnerUserState.Tags.Disabled => OwnerUserStateDto.Inactive,
            OwnerUserState.Tags.Deleted => OwnerUserStateDto.Missing,
            _ => throw new NotSupportedException($"Unsupported owner user state: {state.Presented}")
        };
    }

    /// <summary>
    /// Maps an <b>assigned</b> owner reference to its assignment DTO, or <c>null</c> when the
    /// object is unassigned (absent owner). The DTO is deliberately minimal: it carries what is
    /// needed to persist and round-trip an assignment, not the live display.
    /// </summary>
    /// <param name="owner">The owner reference; <c>null</c> for an unassigned object.</param>
    /// <returns>Wire assignment DTO, or <c>null</c> when unassigned.</returns>
    public static OwnerAssignmentDto? ToAssignmentDto(FSharpOption<OwnerRef> owner)
    {
        if (OptionExt.IsNone(owner))
        {
            return null;
        }

        // Only the user ID is sent, so the display name and user state are not part of an
        // assignment.
        return new OwnerAssignmentDto
        {
            UserId = owner.Value.UserId.AsString()
        };
    }
}
