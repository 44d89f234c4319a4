/*
 * Converts issue-board transfer objects to the issue contract types and back. The To methods
 * return null for a null input, turn null collections into empty lists, and build nested values
 * such as attachments, custom properties, system state, type and state through private helpers.
 * The From methods reject null with ArgumentNullException. Values that come in several kinds are
 * told apart by a type string, either the contract subclass name through nameof or a literal, and
 * an unknown kind throws instead of being skipped.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using static Morph.CSContracts.Actions.ServerUserDefinition;
using Morph.CSContracts.Boards.Issues;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

internal static class IssueMapper {
	/// <summary>
	/// A null dto gives null, but a dto whose Items is null gives an empty list, so callers can
	/// tell a missing response from an empty one. Null entries in Items become null elements.
	/// </summary>
	public static List<Issue>? ToIssueList(IssueListDto? dto) => dto is null ? null : dto.Items?.Select(ToIssue).ToList() ?? [];
	/// <summary>
	/// Same mapping as ToIssueList for the cursor-paged DTO, but the cursors are dropped;
	/// ToIssueListResult keeps them.
	/// </summary>
	public static List<Issue>? ToIssueListFromCursor(IssueListCursorDto? dto) => dto is null ? null : dto.Items?.Select(ToIssue).ToList() ?? [];
	/// <summary>
	/// A null AssignedTo leaves both AssignedToId and AssignedToName null. Dates are converted only
	/// when present. An unknown attachment, custom property or system state type throws here, so
	/// one bad item fails the whole list it belongs to.
	/// </summary>
	public static Issue? ToIssue(IssueDto? dto)
		=> dto is null ? null : new Issue {
			Id = dto.Id,
			BoardId = dto.BoardId,
			Slug = dto.Slug,
			Title = dto.Title,
			Description = dto.Description,
			IdempotencyKey = dto.IdempotencyKey,
			Attachments = dto.Attachments?.Select(ToAttachment).ToList() ?? [],
			IssueType = ToIssueType(dto.Type),
			State = ToIssueState(dto.State),
			SystemState = ToSystemState(dto.SystemState),
			CustomProperties = dto.CustomProperties?.Select(ToCustomProperty).ToList() ?? [],
			AssignedToId = dto.AssignedTo?.Id,
			AssignedToName = dto.AssignedTo?.UserName,
			DueDateLocal = dto.DueDateLocal?.AsOptionalLocal(),
			CreatedUTC = dto.CreatedUTC?.AsOptionalUtc(),
			UpdatedUTC = dto.UpdatedUTC?.AsOptionalUtc()
		};

	/// <summary>
	/// Only the Text kind is mapped, so dto.Type must equal "Text" exactly (ordinal,
	/// case-sensitive), and any other value throws.
	/// </summary>
	private static IssueCustomProperty? ToCustomProperty(IssueCustomPropertyDto? dto) {
		return dto is null ? null
			: dto.Type == nameof(IssueCustomProperty.Text) ? new IssueCustomProperty.Text {
				Value = dto.Text,
				Name = dto.Name
			}
			: throw new Exception("Unexpected issue custom property type: " + dto.Type);
	}

	/// <summary>
	/// The type strings are the contract subclass names, for example "FileReference", which is the
	/// same value FromSetAttachmentRequest writes. A null Id on a server task reference becomes
	/// Guid.Empty, while a catalog asset reference keeps a nullable Id.
	/// </summary>
	private static IssueAttachment? ToAttachment(IssueAttachmentDto? dto) {
		return dto is null ? null
			: dto.Type switch {
				nameof(IssueAttachment.FileReference) => new IssueAttachment.FileReference {
					DisplayName = dto.DisplayName,
					Path = dto.Path
				},
				nameof(IssueAttachment.FolderReference) => new IssueAttachment.FolderReference {
					DisplayName = dto.DisplayName,
					Path = dto.Path
				},
				nameof(IssueAttachment.CatalogAssetReference) => new IssueAttachment.CatalogAssetReference {
					DisplayName = dto.DisplayName,
					Id = dto.Id,
					Path = dto.Path,
					ParameterValues = dto.ParameterValues?.Select(ToParameterValue).ToList() ?? [],
					ResultType = CatalogDtoMapper.ParseResultTypeNullable(dto.ResultTypeCode, true)
				},
				nameof(IssueAttachment.WebLinkReference) => new IssueAttachment.WebLinkReference {
					DisplayName = dto.DisplayName,
					Url = dto.Url
				},
				nameof(IssueAttachment.ServerTaskReference) => new IssueAttachment.ServerTaskReference {
					DisplayName = dto.DisplayName,
					ParameterValues = dto.ParameterValues?.Select(ToParameterValue).ToList() ?? [],
					Id = dto.Id ?? Guid.Empty
				},
				_ => throw new Exception("Unexpected issue attachment type: " + dto.Type)
			};
	}

	/// <summary>
	/// Only the "Text" value type is accepted. FromParameterValue always writes "Text", so values
	/// this mapper produces can be read back.
	/// </summary>
	private static IssueAttachmentParameterValue? ToParameterValue(IssueAttachmentParameterValueDto? dto) {
		return dto is null ? null
			: dto.ValueType != "Text"
				? throw new Exception("Issue attachment parameter value type is not supported: " + dto.ValueType)
				: new IssueAttachmentParameterValue {
					Name = dto.Name,
					Value = dto.ValueRawText
				};
	}

	/// <summary>
	/// These literals must match those written by FromSystemState. The one DateTimeUTC field holds
	/// the auto-archive date for Active and the revival date for Snoozed, and it is ignored for
	/// Archived.
	/// </summary>
	private static IssueSystemState? ToSystemState(IssueSystemStateDto? dto) {
		return dto is null ? null
			: dto.Type switch {
				"Active" => new IssueSystemState.ActiveState {
					AutoArchiveDate = dto.DateTimeUTC?.AsOptionalUtc()
				},
				"Archived" => new IssueSystemState.ArchivedState(),
				"Snoozed" => new IssueSystemState.SnoozedState {
					RevivalDate = dto.DateTimeUTC?.AsOptionalUtc()
				},
				_ => throw new Exception("Unexpected issue system state type: " + dto.Type)
			};
	}

	private static IssueState? ToIssueState(IssueStateDto? dto) {
		return dto is null ? null
			: new IssueState {
				Id = dto.Id,
				Label = dto.Label,
				Icon = dto.Icon
			};
	}

	/// <summary>
	/// PossibleStateIds is copied into a new list; null stays null instead of becoming empty.
	/// </summary>
	private static IssueType? ToIssueType(IssueTypeDto? dto) {
		return dto is null ? null
			: new IssueType {
				Id = dto.Id,
				Label = dto.Label,
				Icon = dto.Icon,
				PossibleStateIds = dto.PossibleStateIds?.ToList()
			};
	}

	/// <summary>
	/// Reverse of ToIssueType, used by FromSpaceSettings for each issue type.
	/// </summary>
	private static IssueTypeDto FromIssueType(IssueType dataContract) {
		return dataContract is null
			? throw new ArgumentNullException(nameof(dataContract))
			: new IssueTypeDto {
				Icon = dataContract.Icon,
				Label = dataContract.Label,
				Id = dataContract.Id,
				PossibleStateIds = dataContract.PossibleStateIds?.ToArray()
			};
	}

	/// <summary>
	/// Each request kind fills only its own fields and never DisplayName. Type is set from the
	/// IssueAttachment subclass name so ToAttachment can map the stored value back. Only the
	/// catalog asset and server task kinds carry parameter values and the two parameter flags.
	/// </summary>
	public static IssueAttachmentDto FromSetAttachmentRequest(SetIssueAttachmentRequest request) {
		if (request is null) {
			throw new ArgumentNullException(nameof(request));
		}

		switch (request) {
			case SetIssueAttachmentRequest.SetFileReference m: return new() { Path = m.Path, Type = nameof(IssueAttachment.FileReference) };
			case SetIssueAttachmentRequest.SetFolderReference m: return new() { Path = m.Path, Type = nameof(IssueAttachment.FolderReference) };
			case SetIssueAttachmentRequest.SetCatalogAssetReference m: return new() {
				Id = m.Id,
				Path = m.Path,
				Type = nameof(IssueAttachment.CatalogAssetReference),
				ParameterValues = m.ParameterValues?.Select(FromParameterValue).ToList() ?? [],
				UseNonDefaultParameters = m.UseNonDefaultParameters,
				PromptForParameters = m.PromptForParameters,
			};
			case SetIssueAttachmentRequest.SetWebLinkReference m: return new() { Url = m.Url, Type = nameof(IssueAttachment.WebLinkReference) };
			case SetIssueAttachmentRequest.SetServerTaskReference m: return new() {
				Id = m.Id,
				Type = nameof(IssueAttachment.ServerTaskReference),
				UseNonDefaultParameters = m.UseNonDefaultParameters,
				PromptForParameters = m.PromptForParameters,
				ParameterValues = m.ParameterValues?.Select(FromParameterValue).ToList() ?? [],
			};
			default: throw new Exception($"Unexpected issue attachment type {request.GetType()}");
		}
	}

	/// <summary>
	/// Name is required and a null name throws ArgumentNullException with the parameter name
	/// "dataContract.Name"; Value may be null.
	/// </summary>
	public static IssueAttachmentParameterValueDto FromParameterValue(IssueAttachmentParameterValue dataContract) {
		return dataContract is null
			? throw new ArgumentNullException(nameof(dataContract))
			: new IssueAttachmentParameterValueDto {
				Name = dataContract.Name ?? throw new ArgumentNullException($"{nameof(dataContract)}.{nameof(dataContract.Name)}"),
				ValueRawText = dataContract.Value,
				ValueType = "Text",
			};
	}

	/// <summary>
	/// Only the Text subclass can be written; any other subclass throws with its runtime type in
	/// the message.
	/// </summary>
	public static IssueCustomPropertyDto FromCustomProperty(IssueCustomProperty dataContract) {
		return dataContract is null
			? throw new ArgumentNullException(nameof(dataContract))
			: dataContract is IssueCustomProperty.Text textProp
				? new IssueCustomPropertyDto {
					Text = textProp.Value,
					Name = textProp.Name,
					Type = nameof(IssueCustomProperty.Text)
				}
				: throw new Exception("Unexpected issue custom property type: " + dataContract.GetType());
	}

	private static IssueStateDto FromIssueState(IssueState dataContract) {
		return dataContract is null
			? throw new ArgumentNullException(nameof(dataContract))
			: new IssueStateDto {
				Icon = dataContract.Icon,
				Label = dataContract.Label,
				Id = dataContract.Id
			};
	}

	/// <summary>
	/// Null type or state collections become empty lists, and eTag is passed through unchanged.
	/// </summary>
	public static IssueSpaceSettings? ToSpaceSettings(IssueSpaceSettingsDto? dto) {
		return dto is null ? null : new IssueSpaceSettings {
			IssueTypes = (dto.IssueTypes ?? []).Select(ToIssueType).ToList(),
			IssueStates = (dto.IssueStates ?? []).Select(ToIssueState).ToList(),
			eTag = dto.eTag
		};
	}

	public static IssueSpaceSettingsDto FromSpaceSettings(IssueSpaceSettings dataContract) {
		if (dataContract is null) {
			throw new ArgumentNullException(nameof(dataContract));
		}

		// Both checks run before any mapping, so a null or empty IssueTypes or IssueStates throws
		// and nothing is built.
		if (!(dataContract.IssueTypes?.Any() ?? false)) {
			throw new Exception("There must be at least one issue type in issue space settings");
		}

		if (!(dataContract.IssueStates?.Any() ?? false)) {
			throw new Exception("There must be at least one issue state in issue space settings");
		}

		return new IssueSpaceSettingsDto {
			eTag = dataContract.eTag,
			IssueStates = dataContract.IssueStates.Select(FromIssueState).ToArray(),
			IssueTypes = dataContract.IssueTypes.Select(FromIssueType).ToArray()
		};
	}

	/// <summary>
	/// Dates are written with DefaultUtcFormat, and a null date leaves DateTimeUTC null. The type
	/// strings mirror those read in ToSystemState.
	/// </summary>
	public static IssueSystemStateDto FromSystemState(IssueSystemState dataContract) {
		return dataContract is null
			? throw new ArgumentNullException(nameof(dataContract))
			: dataContract switch {
				IssueSystemState.ActiveState m => new() {
					DateTimeUTC = m.AutoArchiveDate?.ToString(DefaultRoundTripDatetimeFormat.DefaultUtcFormat),
					Type = "Active"
				},
				IssueSystemState.ArchivedState => new() { Type = "Archived" },
				IssueSystemState.SnoozedState m => new() {
					DateTimeUTC = m.RevivalDate?.ToString(DefaultRoundTripDatetimeFormat.DefaultUtcFormat),
					Type = "Snoozed"
				},
				_ => throw new Exception("Unexpected issue system state type: " + dataContract.GetType())
			};
	}

	/// <summary>
	/// AsUsername sets only UserName and Explicit sets only Id. Nobody and a null user both return
	/// null. Any other subtype throws ArgumentOutOfRangeException.
	/// </summary>
	public static IssueSetAssigneeDto? ToSetAssigneeDto(MaterializedServerUser user) {
		return user switch {
			MaterializedServerUser.AsUsername u => new IssueSetAssigneeDto {
				UserName = u.UserName
			},
			MaterializedServerUser.Explicit u => new IssueSetAssigneeDto {
				Id = u.UserId
			},
			MaterializedServerUser.Nobody or null => null,
			_ => throw new ArgumentOutOfRangeException(nameof(user))
		};
	}

	/// <summary>
	/// Unlike ToIssueListFromCursor, a null dto gives an empty default IssueListResult, not null.
	/// </summary>
	public static IssueListResult ToIssueListResult(IssueListCursorDto? dto) {
		return dto == null
			? new IssueListResult()
			: new IssueListResult {
				Issues = dto.Items?.Select(ToIssue).ToList() ?? [],
				NextCursor = dto.NextCursor,
				PreviousCursor = dto.PreviousCursor
			};
	}
}
