/*
 * Translates shared-memory requests and values between wire DTOs and Cell values. A value travels
 * as a TypeCode string plus a Contents string: FromValueDto parses it into a Cell, and ToValueDto
 * formats a Cell back, both using invariant culture for numbers so "1.5" round-trips. The
 * remaining methods convert set, increment, recall and list requests or responses, and the set and
 * list paths reuse these value conversions.
 */
using Morph.CSContracts;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.FSContracts;
using Morph.Server.Dto.SharedMemory;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class SharedMemoryDtoBuilder
{
	public static ShareMemoryRememberRequest ToSetRequest(SetSharedMemoryValueDto? dto)
	{
		if (dto == null)
		{
			throw new global::System.ArgumentNullException("dto");
		}
		// A null or unrecognized OverwriteBehavior string keeps the default Overwrite; matching is
		// case-sensitive, so "Ignore" also overwrites.
		OverwriteBehavior overwriteBehavior = OverwriteBehavior.Overwrite;
		switch (dto.OverwriteBehavior)
		{
		case "overwrite":
			overwriteBehavior = OverwriteBehavior.Overwrite;
			break;
		case "ignore":
			overwriteBehavior = OverwriteBehavior.IgnoreIfExists;
			break;
		case "fail":
			overwriteBehavior = OverwriteBehavior.ThrowIfExists;
			break;
		}
		return new ShareMemoryRememberRequest
		{
			Key = dto.Key,
			Value = FromValueDto(dto.Value),
			OverwriteBehavior = overwriteBehavior
		};
	}

	public static Cell FromValueDto(SharedMemoryValueDto? dto)
	{
		// A missing DTO or null Contents yields Cell.Nothing whatever the TypeCode is.
		if (dto?.Contents == null)
		{
			return Cell.Nothing;
		}
		return dto.TypeCode switch
		{
			"Boolean" => Cell.NewBoolean(bool.Parse(dto.Contents)),
			"Number" => Cell.NewNumber(decimal.Parse(dto.Contents, global::System.Globalization.CultureInfo.InvariantCulture)),
			"Text" => Cell.NewText(dto.Contents),
			"Error" => Cell.NewError(dto.Contents),
			"Nothing" => Cell.Nothing,
			_ => throw new global::System.ArgumentOutOfRangeException("dto"),
		};
	}

	public static SharedMemoryValueDto ToValueDto(Cell value)
	{
		if (value.IsNothing)
		{
			return new SharedMemoryValueDto
			{
				Contents = null,
				TypeCode = "Nothing"
			};
		}
		// The negated pattern sends number, text and error cells through the checks below and
		// leaves Boolean for the final return; any other Cell kind throws.
		if (!(value is Cell.Boolean boolean))
		{
			if (value is Cell.Number number)
			{
				return new SharedMemoryValueDto
				{
					Contents = number.Item.ToString(global::System.Globalization.CultureInfo.InvariantCulture),
					TypeCode = "Number"
				};
			}
			if (value is Cell.Text textCell)
			{
				return new SharedMemoryValueDto
				{
					Contents = textCell.Item,
					TypeCode = "Text"
				};
			}
			if (value is Cell.Error errorCell)
			{
				return new SharedMemoryValueDto
				{
					Contents = errorCell.Item,
					TypeCode = "Error"
				};
			}
			throw new global::System.ArgumentOutOfRangeException("value");
		}
		return new SharedMemoryValueDto
		{
			Contents = boolean.Item.ToString(),
			TypeCode = "Boolean"
		};
	}

	public static SharedMemoryListResponseDto ToListResponseDto(global::System.Collections.Generic.List<SharedMemoryListRecord> result, bool hasMore)
	{
		return new SharedMemoryListResponseDto
		{
			Items = result.ConvertAll(ToListRecordDto),
			HasMore = hasMore
		};
	}

	/// <summary>
	/// Only Nothing (reported as a null Value) and Number cells are accepted; any other kind
	/// throws.
	/// </summary>
	public static SharedMemoryNumberValueDto ToNumberValueDto(Cell value)
	{
		if (value.IsNothing)
		{
			return new SharedMemoryNumberValueDto
			{
				Value = null
			};
		}
		if (value is Cell.Number number)
		{
			return new SharedMemoryNumberValueDto
			{
				Value = number.Item
			};
		}
		throw new global::System.ArgumentOutOfRangeException("value");
	}

	public static (Cell.Number CellValue, MissingKeyBehavior KeyNotFoundBehavior) ToCellAndBehavior(IncrementSharedMemoryValueDto dto)
	{
		// Enum.Parse here is case-sensitive and throws on an unknown behavior name; the cast to
		// Cell.Number relies on NewNumber producing the Number case.
		return ((Cell.Number)Cell.NewNumber(dto.Value), (MissingKeyBehavior)global::System.Enum.Parse(typeof(MissingKeyBehavior), dto.MissingKeyBehavior));
	}

	public static SharedMemoryRecallKeyNotFoundOption ToKeyNotFoundOption(SharedMemoryRecallKeyNotFoundOptionDto dto)
	{
		return dto switch
		{
			SharedMemoryRecallKeyNotFoundOptionDto.Fail => SharedMemoryRecallKeyNotFoundOption.Fail, 
			SharedMemoryRecallKeyNotFoundOptionDto.ReturnError => SharedMemoryRecallKeyNotFoundOption.ReturnError, 
			_ => throw new global::System.ArgumentOutOfRangeException("dto", dto, "Unknown SharedMemoryRecallKeyNotFoundOptionDto value"), 
		};
	}

	private static SharedMemoryListRecordDto ToListRecordDto(SharedMemoryListRecord input)
	{
		return new SharedMemoryListRecordDto
		{
			Key = input.Key,
			Value = ToValueDto(input.Value),
			Author = input.Author,
			Modified = input.Modified
		};
	}
}
