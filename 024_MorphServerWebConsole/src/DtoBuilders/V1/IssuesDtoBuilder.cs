/*
 * Converts between issue domain objects and the web console's API DTOs, and turns incoming DTOs
 * into service request objects. Outbound, the ToDto overloads pattern-match each entity subtype
 * (system state, attachment, custom property, parameter value) to a string Type tag, and inbound
 * the FromDto overloads read those same tags back into subtypes, so the two tag sets must stay in
 * step. A JSON Patch edit runs in three steps: ToPatchableDto builds an editable DTO from the
 * stored issue, ApplyPatchDoc applies the patch and normalizes it, and ToUpdateIssueRequest
 * compares the result with the stored issue to build the update request. All members are static
 * and hold no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.Boards;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

/// <summary>
/// Stateless mapping helpers for issues, issue lists, issue-space settings and the create, update
/// and system-state requests.
/// </summary>
[PublicAPI]
public static class IssuesDtoBuilder
{
	/// <summary>
	/// Maps every issue it is given and always reports HasMore as false, so the caller must pass
	/// the complete list.
	/// </summary>
	public static IssueListDto ToListDto(IEnumerable<IssueEntity> issues) => new()
	{
		Items = issues.Select(ToDto).ToList(),
		HasMore = false,
	};

	/// <summary>
	/// Same mapping as ToListDto, but the items go in the Issues property of the older list shape.
	/// </summary>
	[Obsolete("This is a legacy DTO for backward compatibility with old clients. Use ToListDto instead.")]
	public static IssueListDtoV1 ToListDtoV1(IEnumerable<IssueEntity> issues) => new()
	{
		Issues = issues.Select(ToDto).ToList(),
		HasMore = false,
	};

	/// <summary>
	/// Builds keyset cursors from the edge items of the page: the next cursor from the last issue's
	/// creation time and id, the previous cursor from the first issue's. For example, a page [A(t1,
	/// id1), B(t2, id2)] with HasNext set gets NextCursor = encode(t2, id2, Next).
	/// </summary>
	public static IssueListCursorDto ToCursorListDto(this ListIssueResult result)
	{
		var items = result.Issues.Select(ToDto).ToList();

		var dtoResult = new IssueListCursorDto { Items = items };

		// On an empty page both of these are null, so no cursor is produced even when HasNext or
		// HasPrevious is set.
		var last = result.Issues.LastOrDefault();
		var first = result.Issues.FirstOrDefault();

		if (result.HasNext && last != null)
		{
			// An edge issue with no creation time yields no cursor, so the client sees no further
			// page in that direction.
			if (last.CreatedUTC.HasValue)
			{
				dtoResult.NextCursor = PaginationCursor
					.FromDateIdKeys(
						last.CreatedUTC.Value,
						last.Id,
						CursorDirection.Next)
					.Encode();
			}
		}

		if (result.HasPrevious && first != null)
		{
			if (first.CreatedUTC.HasValue)
			{
				dtoResult.PreviousCursor = PaginationCursor
					.FromDateIdKeys(
						first.CreatedUTC.Value,
						first.Id,
						CursorDirection.Previous)
					.Encode();
			}
		}

		return dtoResult;
	}

	/// <summary>
	/// Unlike the plain list mapping, HasMore here is passed through from the search result.
	/// </summary>
	public static SearchResultIssueListDto ToListDto(SearchIssueResult result) => new()
	{
		Items = result.Issues.Select(ToDto).ToList(),
		HasMore = result.HasMore,
	};

	/// <summary>
	/// Each nested value goes through the ToDto overload chosen by its static type, and each
	/// overload decides for itself how it treats null.
	/// </summary>
	public static IssueDto ToDto(IssueEntity item) => new()
	{
		Id = item.Id,
		Title = item.Title,
		Description = item.Description,
		IdempotencyKey = item.IdempotencyKey,
		State = ToDto(item.State),
		Type = ToDto(item.IssueType),
		Attachments = ToDto(item.Attachments),
		CustomProperties = ToDto(item.CustomProperties),
		BoardId = item.BoardId,
		Slug = item.Slug,
		SystemState = ToDto(item.SystemState),
		AssignedTo = ToDto(item.AssignedTo),
		DueDateLocal = item.DueDateLocal,
		CreatedUTC = item.CreatedUTC,
		UpdatedUTC = item.UpdatedUTC,
		LogicalClock = item.LogicalClock,
	};

	/// <summary>
	/// The null-conditional makes a null assignee compare as not true, so both a null assignee and
	/// one where IsSome is false map to a null DTO.
	/// </summary>
	private static IssueAssigneeDto ToDto(IssueAssignee assignee)
	{
		return assignee?.IsSome() != true ? null : new IssueAssigneeDto
		{
			Id = assignee.ToUserIdString(),
			UserName = assignee.UserName,
			IsMissingOrInvalid = assignee.IsMissingOrInvalid,
		};
	}

	private static IssueTypeDto ToDto(IssueTypeEntity issueType) => new()
	{
		Id = issueType.Id,
		Label = issueType.Label,
		Icon = issueType.Icon,
	};

	private static IssueStateDto ToDto(IssueStateEntity issueState) => new()
	{
		Id = issueState.Id,
		Label = issueState.Label,
		Icon = issueState.Icon,
	};

	/// <summary>
	/// Active and Snoozed put the same date into both Date and DateTimeUTC, while Archived carries
	/// no date. Any other subtype throws and fails the whole issue conversion.
	/// </summary>
	private static IssueSystemStateDto ToDto(IssueSystemState systemState)
	{
		if (systemState == null)
			return null;

		return systemState switch
		{
			IssueSystemState.ActiveState x => new IssueSystemStateDto
			{
				Type = "Active",
				Date = x.AutoArchiveDateUTC,
				DateTimeUTC = x.AutoArchiveDateUTC,
			},
			IssueSystemState.ArchivedState => new IssueSystemStateDto
			{
				Type = "Archived",
			},
			IssueSystemState.SnoozedState x => new IssueSystemStateDto
			{
				Type = "Snoozed",
				Date = x.RevivalDateUTC,
				DateTimeUTC = x.RevivalDateUTC,
			},
			_ => throw new ArgumentOutOfRangeException(nameof(systemState)),
		};
	}

	/// <summary>
	/// A null list maps to null, not to an empty list. Only the Text subtype is known, and any
	/// other subtype throws.
	/// </summary>
	private static List<IssueCustomPropertyDto> ToDto(List<IssueCustomPropertyEntity> customProperties)
	{
		if (customProperties == null)
			return null;
		var res = new List<IssueCustomPropertyDto>();
		foreach (var customProperty in customProperties)
		{
			switch (customProperty)
			{
			case IssueCustomPropertyEntity.Text x:
				res.Add(new IssueCustomPropertyDto
				{
					Type = "Text",
					Name = x.Name,
					Text = x.Value,
				});
				break;
			default:
				throw new ArgumentException($"Unknown custom property type {customProperty.GetType()}");
			}
		}

		return res;
	}

	/// <summary>
	/// A null list maps to null. Each subtype gets its Type tag here, and FromDto reads those same
	/// tags back. An unknown subtype throws and stops the whole issue conversion.
	/// </summary>
	private static List<IssueAttachmentDto> ToDto(List<IssueAttachmentEntity> itemAttachments)
	{
		if (itemAttachments == null)
			return null;
		var res = new List<IssueAttachmentDto>();
		foreach (var itemAttachment in itemAttachments)
		{
			switch (itemAttachment)
			{
			case IssueAttachmentEntity.FileReference x:
				res.Add(new IssueAttachmentDto
				{
					Type = "File",
					Path = x.Path,
				});
				break;
			case IssueAttachmentEntity.FolderReference x:
				res.Add(new IssueAttachmentDto
				{
					Type = "Folder",
					Path = x.Path,
				});
				break;
			// Catalog items carry both Id and Path outbound, and a null ParameterValues becomes an
			// empty list rather than null.
			case IssueAttachmentEntity.CatalogAssetReference x:
				res.Add(new IssueAttachmentDto
				{
					Type = "CatalogItem",
					Id = x.Id,
					Path = x.Path,
					ResultTypeCode = x.ResultType?.ToString(),
					DisplayName = x.DisplayName,
					UseNonDefaultParameters = x.UseNonDefaultParameters,
					PromptForParameters = x.PromptForParameters,
					ParameterValues = x.ParameterValues?.Select(ToParameterValueDto).ToList() ?? [],
				});
				break;
			case IssueAttachmentEntity.WebLinkReference x:
				res.Add(new IssueAttachmentDto
				{
					Type = "WebLink",
					Url = x.Url,
					Text = x.Text,
					DisplayName = x.DisplayName,
				});
				break;
			case IssueAttachmentEntity.ServerTaskReference x:
				res.Add(new IssueAttachmentDto
				{
					Type = "ServerTask",
					Id = x.Id,
					DisplayName = x.DisplayName,
					UseNonDefaultParameters = x.UseNonDefaultParameters,
					PromptForParameters = x.PromptForParameters,
					ParameterValues = x.ParameterValues?.Select(ToParameterValueDto).ToList() ?? [],
				});
				break;
			default:
				throw new ArgumentException($"Unknown attachment type {itemAttachment.GetType()}");
			}
		}

		return res;
	}

	/// <summary>
	/// The Value subtype is turned into a ValueType tag, and only the field that matches that tag
	/// is filled. An unknown subtype throws ArgumentOutOfRangeException.
	/// </summary>
	private static IssueAttachmentParameterValueDto ToParameterValueDto(IssueAttachmentParameterValue value)
	{
		var res = new IssueAttachmentParameterValueDto
		{
			Name = value.Name,
		};
		switch (value.Value)
		{
		case IssueAttachmentParameterValue.ParameterValue.CellNothingValue:
			res.ValueType = "Nothing";
			break;
		case IssueAttachmentParameterValue.ParameterValue.CellTextValue x:
			res.ValueType = "Cell.Text";
			res.ValueCellText = x.TextContents;
			break;
		case IssueAttachmentParameterValue.ParameterValue.RawTextValue x:
			res.ValueType = "Raw.Text";
			res.ValueRawText = x.Value;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}

		return res;
	}

	/// <summary>
	/// Converts DTO to service create-request contract.
	/// </summary>
	public static CreateIssueRequest ToCreateIssueRequest(CreateIssueRequestDto dto, string userName, InitiatorContext initiatorContext)
		=> new()
		{
			Title = dto.Title,
			Description = dto.Description,
			StateId = dto.StateId,
			IssueTypeCode = dto.TypeId,
			BoardId = dto.BoardId,
			Assignee = FromDto(dto.Assignee),
			DueDateLocal = dto.DueDateLocal,
			IdempotencyKey = dto.IdempotencyKey,
			Attachments = FromDto(dto.Attachments) ?? [],
			CustomProperties = FromDto(dto.CustomProperties) ?? [],
			AutoArchiveDate = dto.AutoArchiveDate,
			InitiatorContext = initiatorContext,
			UserName = userName,
		};

	/// <summary>
	/// Id takes precedence over UserName. If both are null or empty, the result is null, the same
	/// as sending no assignee.
	/// </summary>
	private static ResolvableUser FromDto(IssueSetAssigneeDto dto)
	{
		if (dto == null)
			return null;

		if (!string.IsNullOrEmpty(dto.Id))
			return ResolvableUser.NewId(UserId.FromString(dto.Id));

		if (!string.IsNullOrEmpty(dto.UserName))
			return ResolvableUser.NewUserName(dto.UserName);

		return null;
	}

	/// <summary>
	/// Rejects a missing state or an empty id list before building the request.
	/// </summary>
	public static SetIssueSystemStateRequest ToSetIssueSystemStateRequest(
		SetIssueSystemStateRequestDto dto,
		InitiatorContext currentContextInitiatorContext)
	{
		if (dto.SystemState == null)
			throw new DataValidationError(nameof(dto.SystemState), "System state is required");
		if (dto.IssueIds == null || dto.IssueIds.Length == 0)
			throw new DataValidationError(nameof(dto.IssueIds), "At least one issue id is required");

		// The HashSet drops repeated ids, so [a, b, a] becomes two ids and no issue is targeted
		// twice.
		return new SetIssueSystemStateRequest
		{
			IssueIds = new HashSet<Guid>(dto.IssueIds).ToArray(),
			SystemState = FromDto(dto.SystemState),
			InitiatorContext = currentContextInitiatorContext,
		};
	}

	/// <summary>
	/// Converts DTO to service update-request contract.
	/// </summary>
	public static UpdateIssueRequest ToUpdateIssueRequest(
		string issueSlug,
		IssueEntity original,
		UpdateIssueRequestDto dto,
		string userName,
		InitiatorContext currentContextInitiatorContext)
		=> new()
		{
			Slug = issueSlug ?? throw new DataValidationError(nameof(issueSlug), "Issue slug is required"),
			Title = dto.Title,
			Description = dto.Description,
			State = dto.StateId,
			StateWasModified = original == null || !string.Equals(dto.StateId, original.State?.Id, StringComparison.Ordinal),
			Type = dto.TypeId,
			TypeWasModified = original == null || !string.Equals(dto.TypeId, original.IssueType?.Id, StringComparison.Ordinal),
			SystemState = FromDto(dto.SystemState),
			Assignee = FromDto(dto.Assignee),
			DueDateLocal = dto.DueDateLocal,
			Attachments = FromDto(dto.Attachments) ?? new List<SetIssueAttachmentRequest>(),
			CustomProperties = FromDto(dto.CustomProperties) ?? new List<IssueCustomPropertyEntity>(),
			InitiatorContext = currentContextInitiatorContext,
			UserName = userName,
		};

	/// <summary>
	/// Starts from the stored issue's current values so that patch paths operate on real data. The
	/// attachment and custom property lists come from the outbound ToDto overloads, so they can be
	/// null when the entity's lists are null.
	/// </summary>
	public static UpdateIssueRequestDto ToPatchableDto(IssueEntity issue) => new()
	{
		Title = issue.Title,
		Description = issue.Description,
		StateId = issue.State?.Id,
		TypeId = issue.IssueType?.Id,
		SystemState = ToDto(issue.SystemState),
		Assignee = AsPatchableSetAssigneeDto(issue.AssignedTo),
		DueDateLocal = issue.DueDateLocal,
		Attachments = ToDto(issue.Attachments),
		CustomProperties = ToDto(issue.CustomProperties),
	};

	/// <summary>
	/// Copies only the UserName, even when the assignee is not set. The Id stays empty until a
	/// patch supplies one.
	/// </summary>
	private static IssueSetAssigneeDto AsPatchableSetAssigneeDto(IssueAssignee issueAssignedTo)
	{
		if (issueAssignedTo == null)
			return null;
		return new IssueSetAssigneeDto
		{
			UserName = issueAssignedTo.UserName,
		};
	}

	/// <summary>
	/// Mutates the patchDto passed in and returns that same instance.
	/// </summary>
	public static UpdateIssueRequestDto
		ApplyPatchDoc(
			UpdateIssueRequestDto patchDto,
			JsonPatchDocument<UpdateIssueRequestDto> patchDoc,
			ModelStateDictionary modelState
		)
	{
		// Patch errors go into modelState instead of throwing. When modelState is invalid, the DTO
		// is returned without the normalization below, and the caller must check modelState.
		patchDoc.ApplyTo(patchDto, modelState);
		if (!modelState.IsValid)
			return patchDto;

		// ToPatchableDto copied both Id and Path for catalog items. Clearing Path leaves only Id
		// for FromDto, and a catalog item that also has no Id will then fail FromDto's Id-or-path
		// check.
		foreach (var attachment in (patchDto.Attachments ?? new List<IssueAttachmentDto>()).Where(attachment => attachment.Type == "CatalogItem"))
			attachment.Path = null;

		// ToPatchableDto fills only UserName. When a patch also sets Id while the old UserName is
		// still present, the old UserName is cleared, so the new Id wins.
		if (patchDto.Assignee?.Id != null && patchDto.Assignee.UserName != null)
			patchDto.Assignee.UserName = null;

		return patchDto;
	}

	/// <summary>
	/// Matches the Type tag exactly and case-sensitively, and reads only DateTimeUTC, ignoring
	/// Date. An unknown tag throws ArgumentOutOfRangeException instead of a DataValidationError.
	/// </summary>
	public static IssueSystemState FromDto(IssueSystemStateDto dtoSystemState)
	{
		if (dtoSystemState == null)
			return null;

		return dtoSystemState.Type switch
		{
			"Active" => new IssueSystemState.ActiveState
			{
				AutoArchiveDateUTC = dtoSystemState.DateTimeUTC,
			},
			"Archived" => new IssueSystemState.ArchivedState(),
			"Snoozed" => new IssueSystemState.SnoozedState
			{
				RevivalDateUTC = dtoSystemState.DateTimeUTC,
			},
			_ => throw new ArgumentOutOfRangeException("Type"),
		};
	}

	/// <summary>
	/// The entity's ETag is passed through so it can come back with the next settings save.
	/// </summary>
	public static IssueSpaceSettingsDto ToSettingsDto(IssueSpaceSettingsEntity settings) => new()
	{
		IssueTypes = settings.IssueTypes.Select(ToDto).ToArray(),
		IssueStates = settings.IssueStates.Select(ToDto).ToArray(),
		eTag = settings.ETag,
	};

	/// <summary>
	/// A null DTO yields null, but a non-null one must define at least one type and one state, with
	/// no repeated ids.
	/// </summary>
	public static IssueSpaceSettingsEntity ToSettingsEntity(IssueSpaceSettingsDto dto)
	{
		if (dto == null)
			return null;
		if (dto.IssueTypes == null || dto.IssueTypes.Length == 0)
			throw new DataValidationError(nameof(dto.IssueTypes), "At least one issue type should be defined");
		if (dto.IssueStates == null || dto.IssueStates.Length == 0)
			throw new DataValidationError(nameof(dto.IssueStates), "At least one issue state should be defined");
		// Ids are grouped with exact equality, so ["bug", "task", "bug"] gives a "bug" group of
		// two and is rejected, while "Bug" and "bug" both pass.
		if (dto.IssueTypes.GroupBy(x => x.Id).Any(x => x.Count() > 1))
			throw new DataValidationError(nameof(dto.IssueTypes), "Duplicate issue type ids");
		if (dto.IssueStates.GroupBy(x => x.Id).Any(x => x.Count() > 1))
			throw new DataValidationError(nameof(dto.IssueStates), "Duplicate issue state ids");

		return new IssueSpaceSettingsEntity
		{
			IssueTypes = dto.IssueTypes?.Select(FromDto).ToList() ?? [],
			IssueStates = dto.IssueStates?.Select(FromDto).ToList() ?? [],
			ETag = dto.eTag,
		};
	}

	/// <summary>
	/// Straight field copy, and a null DTO stays null.
	/// </summary>
	private static IssueStateEntity FromDto(IssueStateDto dto)
	{
		if (dto == null)
			return null;
		return new IssueStateEntity
		{
			Id = dto.Id,
			Label = dto.Label,
			Icon = dto.Icon,
		};
	}

	/// <summary>
	/// Straight field copy, and a null DTO stays null.
	/// </summary>
	private static IssueTypeEntity FromDto(IssueTypeDto dto)
	{
		if (dto == null)
			return null;
		return new IssueTypeEntity
		{
			Id = dto.Id,
			Label = dto.Label,
			Icon = dto.Icon,
		};
	}

	/// <summary>
	/// Reverses the outbound attachment mapping using the same Type tags, matched case-sensitively.
	/// An unknown tag throws ArgumentException. A null list returns null, which the request
	/// builders replace with an empty list.
	/// </summary>
	private static List<SetIssueAttachmentRequest> FromDto(List<IssueAttachmentDto> itemAttachments)
	{
		if (itemAttachments == null)
			return null;
		var res = new List<SetIssueAttachmentRequest>();
		foreach (var itemAttachment in itemAttachments)
		{
			switch (itemAttachment.Type)
			{
			case "File":
				res.Add(new SetIssueAttachmentRequest.SetFileReference
				{
					Path = itemAttachment.Path,
				});
				break;
			case "Folder":
				res.Add(new SetIssueAttachmentRequest.SetFolderReference
				{
					Path = itemAttachment.Path,
				});
				break;
			case "CatalogItem":
				// A catalog attachment may be identified by Id, by Path or by both, but at least
				// one of them is required.
				if (itemAttachment.Id is null && itemAttachment.Path is null)
					throw new DataValidationError("Id", "Catalog item id or path is required for Catalog attachment");
				res.Add(new SetIssueAttachmentRequest.SetCatalogAssetReference()
				{
					Id = itemAttachment.Id,
					Path = itemAttachment.Path,
					UseNonDefaultParameters = itemAttachment.UseNonDefaultParameters ?? false,
					PromptForParameters = itemAttachment.PromptForParameters ?? false,
					ParameterValues = FromParameterValueDtoCollection(itemAttachment.ParameterValues),
				});
				break;
			// Only Url and Text are carried into the request. The DisplayName that ToDto emits for
			// web links is not read back.
			case "WebLink":
				res.Add(new SetIssueAttachmentRequest.SetWebLinkReference
				{
					Url = itemAttachment.Url,
					Text = itemAttachment.Text,
				});
				break;
			case "ServerTask":
				// The entry is filled step by step because Id must be checked for null before it
				// is unwrapped with .Value.
				var entry = new SetIssueAttachmentRequest.SetServerTaskReference();
				if (itemAttachment.Id is null)
					throw new DataValidationError(nameof(itemAttachment.Id), "Server task id is required for Server task attachment");
				entry.Id = itemAttachment.Id.Value;
				entry.UseNonDefaultParameters = itemAttachment.UseNonDefaultParameters ?? false;
				entry.PromptForParameters = itemAttachment.PromptForParameters ?? false;
				entry.ParameterValues = FromParameterValueDtoCollection(itemAttachment.ParameterValues);
				res.Add(entry);
				break;
			default:
				throw new ArgumentException("Unknown attachment type " + itemAttachment.Type);
			}
		}

		return res;
	}

	/// <summary>
	/// A null collection stays null here, whereas the outbound mapping turns a null collection into
	/// an empty one.
	/// </summary>
	private static List<IssueAttachmentParameterValue> FromParameterValueDtoCollection(List<IssueAttachmentParameterValueDto> dto)
	{
		if (dto == null)
			return null;
		var res = new List<IssueAttachmentParameterValue>();
		var names = new HashSet<string>();
		foreach (var x in dto)
		{
			// HashSet.Add returns false for a repeat, so names ["a", "b", "a"] fail on the third
			// entry. The default comparer is case-sensitive, so "A" and "a" are both accepted.
			if (!names.Add(x.Name))
				throw new DataValidationError(nameof(x.Name), $"Duplicate attachment parameter name {x.Name}");

			res.Add(FromParameterValueDto(x));
		}

		return res;
	}

	/// <summary>
	/// Builds the Value subtype from the ValueType tag, the reverse of ToParameterValueDto. Unlike
	/// the outbound side, an unsupported tag raises a DataValidationError.
	/// </summary>
	private static IssueAttachmentParameterValue FromParameterValueDto(IssueAttachmentParameterValueDto dto)
	{
		if (dto == null)
			return null;
		var res = new IssueAttachmentParameterValue
		{
			Name = dto.Name,
		};
		switch (dto.ValueType)
		{
		case "Nothing":
			res.Value = new IssueAttachmentParameterValue.ParameterValue.CellNothingValue();
			break;
		case "Cell.Text":
			res.Value = new IssueAttachmentParameterValue.ParameterValue.CellTextValue
			{
				TextContents = dto.ValueCellText,
			};
			break;
		case "Raw.Text":
			res.Value = new IssueAttachmentParameterValue.ParameterValue.RawTextValue
			{
				Value = dto.ValueRawText,
			};
			break;
		default:
			throw new DataValidationError(nameof(dto.ValueType), "Unsupported value type " + dto.ValueType);
		}

		return res;
	}

	/// <summary>
	/// Only the Text tag is accepted, and any other tag throws ArgumentException. A null list
	/// returns null, which the request builders replace with an empty list.
	/// </summary>
	private static List<IssueCustomPropertyEntity> FromDto(List<IssueCustomPropertyDto> customProperties)
	{
		if (customProperties == null)
			return null;

		var res = new List<IssueCustomPropertyEntity>();
		foreach (var customProperty in customProperties)
		{
			switch (customProperty.Type)
			{
			case "Text":
				res.Add(new IssueCustomPropertyEntity.Text
				{
					Name = customProperty.Name,
					Value = customProperty.Text,
				});
				break;
			default:
				throw new ArgumentException("Unknown custom property type " + customProperty.Type);
			}
		}

		return res;
	}
}
