using Morph.AgentContracts.RPCModels.SharedMemory;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
/// Converts between shared-memory models and their strongly typed RPC DTO equivalents.
/// </summary>
public static class SharedMemoryDtoBuilder
{
    /// <summary>
    /// Builds an increment request DTO from the incoming key, shared-memory value, and missing-key strategy.
    /// </summary>
    /// <param name="key">The shared-memory key to increment.</param>
    /// <param name="value">The shared-memory number state providing the increment amount.</param>
    /// <param name="missingKeyBehavior">The strategy used when the key does not exist.</param>
    /// <returns>A strongly typed shared-memory increment DTO.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the provided cell value is not numeric.</exception>
    public static IncrementSharedMemoryDto ToDto(string key, SharedMemoryState value, MissingKeyBehavior missingKeyBehavior)
    {
        // Only a numeric cell can be an increment amount; text, boolean, error or empty values
        // throw before anything is sent.
        if (value.ToCell() is not Cell.Number incrementBy)
        {
            throw new InvalidOperationException("Add supports only numeric values");
        }
        
        return new IncrementSharedMemoryDto()
        {
            Key = key,
            Value = incrementBy.Item,
            MissingKeyBehavior = (MissingKeyBehaviorDto)missingKeyBehavior
        };
    }

    /// <summary>
    /// Converts a shared-memory number DTO into the domain cell representation.
    /// </summary>
    /// <param name="dto">The DTO containing the numeric shared-memory value.</param>
    /// <returns>A numeric cell when a value is present; otherwise <see cref="Cell.Nothing"/>.</returns>
    public static Cell ToCell(SharedMemoryNumberDto dto)
    {
        // A message with no number becomes an empty cell, not zero.
        if (dto.Value is not  { } value )
        {
            return Cell.Nothing;
        }
        
        return Cell.NewNumber(value);
    }

    /// <summary>
    /// Converts a shared-memory cell into its strongly typed RPC DTO representation.
    /// </summary>
    /// <param name="result">The shared-memory cell returned by the executor.</param>
    /// <returns>A cell DTO with the discriminant and corresponding typed value populated.</returns>
    /// <exception cref="ArgumentException">Thrown when the cell contains an unsupported value shape.</exception>
    public static SharedMemoryCellDto ToCellDto(Cell result)
    {
        // The empty case is checked first, so every other case in the switch carries a value.
        if (result.IsNothing)
        {
            return new SharedMemoryCellDto
            {
                Type = "nothing",
                NumberValue = decimal.Zero,
                TextValue = null,
                BooleanValue = false,
            };
        }
        
        // These type strings must match the ones read in FromCellDto; a change to one without the
        // other breaks the round trip.
        return result switch
        {
            Cell.Error e => new SharedMemoryCellDto { Type = "error", NumberValue = decimal.Zero, TextValue = null, BooleanValue = false, ErrorValue = e.Item },
            Cell.Number n => new SharedMemoryCellDto { Type = "number", NumberValue = n.Item, TextValue = null, BooleanValue = false },
            Cell.Text t => new SharedMemoryCellDto { Type = "text", NumberValue = decimal.Zero, TextValue = t.Item, BooleanValue = false },
            Cell.Boolean b => new SharedMemoryCellDto { Type = "boolean", NumberValue = decimal.Zero, TextValue = null, BooleanValue = b.Item },
            _ => throw new ArgumentException("Unsupported cell type"),
        };
    }

    /// <summary>
    /// Converts a strongly typed shared-memory cell DTO into the domain cell representation.
    /// </summary>
    /// <param name="sharedMemoryCellDto">The DTO to convert.</param>
    /// <returns>The corresponding domain cell.</returns>
    public static Cell FromCellDto(SharedMemoryCellDto sharedMemoryCellDto)
    {
        // An unknown type string turns into an error cell carrying that string, not an exception,
        // so one bad item does not fail a whole listing.
        return sharedMemoryCellDto.Type switch
        {
            "number" => Cell.NewNumber(sharedMemoryCellDto.NumberValue),
            "text" => Cell.NewText(sharedMemoryCellDto.TextValue),
            "boolean" => Cell.NewBoolean(sharedMemoryCellDto.BooleanValue),
            "error" => Cell.NewError(sharedMemoryCellDto.ErrorValue),
            "nothing" => Cell.Nothing,
            _ => Cell.NewError($"Unexpected cell type: {sharedMemoryCellDto.Type}"),
        };
    }

    /// <summary>
    /// Converts a list of domain shared-memory records into a strongly typed list response DTO.
    /// </summary>
    /// <param name="records">The shared-memory records returned by the domain service.</param>
    /// <returns>The strongly typed list response DTO.</returns>
    public static SharedMemoryListResponseDto ToListResponseDto(List<SharedMemoryListRecord>? records)
    {
        // A null record list gives an empty listing, never a null item list.
        if (records == null)
        {
            return new SharedMemoryListResponseDto
            {
                Items = new List<SharedMemoryListItemDto>()
            };
        }

        var items = records.Select(record => new SharedMemoryListItemDto
        {
            Key = record.Key,
            Value = ToCellDto(record.Value),
            Author = record.Author,
            Modified = record.Modified?.ToString("o", CultureInfo.InvariantCulture)
        }).ToList();

        return new SharedMemoryListResponseDto
        {
            Items = items
        };
    }

    /// <summary>
    /// Converts a strongly typed shared-memory list response DTO into domain shared-memory records.
    /// </summary>
    /// <param name="dto">The strongly typed list response DTO to convert.</param>
    /// <returns>The corresponding list of domain shared-memory records.</returns>
    public static List<SharedMemoryListRecord> FromListResponseDto(SharedMemoryListResponseDto? dto)
    {
        if (dto?.Items == null)
        {
            return new List<SharedMemoryListRecord>();
        }

        return dto.Items.Select(item =>
        {
            DateTime? modified = null;
            // A date that is empty or cannot be parsed becomes null, so one bad timestamp does not
            // fail the listing.
            if (!string.IsNullOrEmpty(item.Modified) && DateTime.TryParse(item.Modified, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsedDate))
            {
                modified = parsedDate;
            }

            return new SharedMemoryListRecord(
                item.Key,
                FromCellDto(item.Value),
                item.Author,
                modified
            );
        }).ToList();
    }
}
