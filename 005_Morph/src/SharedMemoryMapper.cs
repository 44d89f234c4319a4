/*
 * Maps between Cell values and the DTOs of a shared memory key store: increment requests go out,
 * while single values, numeric results and key listings come in. Absent data on the way in becomes
 * Cell.Nothing or an empty list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.CSContracts.MutableStates;
using Morph.FSContracts;
internal static class SharedMemoryMapper
{
    public static IncrementSharedMemoryValueDto CreateIncrementDto(string key, decimal value, MissingKeyBehavior missingKeyBehavior)
    {
        return new IncrementSharedMemoryValueDto
        {
            Key = key,
            Value = value,
            MissingKeyBehavior = missingKeyBehavior.ToString()
        };
    }
    public static Cell ToNumberCell(SharedMemoryNumberValueDto record)
    {
        if (record.Value is not { } incrementValue)
            return Cell.Nothing;
        return Cell.NewNumber(incrementValue);
    }
    public static Cell ToCell(SharedMemoryValueDto? valueDto)
    {
        // A null DTO or null contents gives Nothing before the type code is read, whatever that
        // code says.
        if (valueDto?.Contents == null)
            return Cell.Nothing;
        switch (valueDto.TypeCode)
        {
            // Type codes match case-sensitively; Boolean text goes through bool.Parse, numbers are
            // parsed with the invariant culture so "1.5" reads the same on every machine, and text
            // either parser rejects throws a FormatException.
            case "Boolean": return Cell.NewBoolean(bool.Parse(valueDto.Contents));
            case "Number": return Cell.NewNumber(decimal.Parse(valueDto.Contents, System.Globalization.CultureInfo.InvariantCulture));
            case "Text": return Cell.NewText(valueDto.Contents);
            case "Error": return Cell.NewError(valueDto.Contents);
            case "Nothing": return Cell.Nothing;
            default:
                throw new ArgumentOutOfRangeException("Invalid shared memory value dto type code.");
        }
    }
    public static List<SharedMemoryListRecord> ToListRecords(SharedMemoryListResponseDto? response)
    {
        if (response?.Items == null) return new List<SharedMemoryListRecord>();
        return response.Items.Select(c => new SharedMemoryListRecord(c.Key, ToCell(c.Value), c.Author, c.Modified)).ToList();
    }
}
