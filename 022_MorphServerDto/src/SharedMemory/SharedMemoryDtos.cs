using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.Server.Dto.SharedMemory;

// The shared memory DTOs of the space shared memory API (024 SpaceSharedMemoryApiController and SharedMemoryDtoBuilder),
// written from their callers, in the JSON shape of the 005 server SDK client's copies.

/// <summary>
/// A value as text, with the type code (Nothing, Boolean, Number, Text, Error) that tells how to read it.
/// </summary>
public class SharedMemoryValueDto
{
    [JsonProperty("contents")]
    public string Contents { get; set; }

    [JsonProperty("typeCode")]
    public string TypeCode { get; set; }
}

/// <summary>
/// Sets a key; the overwrite behavior is "overwrite", "ignore" or "fail".
/// </summary>
public class SetSharedMemoryValueDto
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("value")]
    public SharedMemoryValueDto Value { get; set; }

    [JsonProperty("overwriteBehavior")]
    public string OverwriteBehavior { get; set; }
}

public class DeleteSharedMemoryResponseDto
{
    [JsonProperty("deletedCount")]
    public int DeletedCount { get; set; }
}

public class SharedMemoryRecallListRequestDto
{
    [JsonProperty("keys")]
    public string[] Keys { get; set; }

    [JsonProperty("keyNotFoundOption")]
    public SharedMemoryRecallKeyNotFoundOptionDto KeyNotFoundOption { get; set; }
}

public class SharedMemoryListRecordDto
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("value")]
    public SharedMemoryValueDto Value { get; set; }

    [JsonProperty("author")]
    public string Author { get; set; }

    [JsonProperty("modified")]
    public DateTime? Modified { get; set; }
}

public class SharedMemoryListResponseDto
{
    [JsonProperty("items")]
    public List<SharedMemoryListRecordDto> Items { get; set; } = new List<SharedMemoryListRecordDto>();

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}

/// <summary>
/// Adds a number to a key; the missing key behavior names a 004 MissingKeyBehavior (Throw, UseDefault).
/// </summary>
public class IncrementSharedMemoryValueDto
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("value")]
    public decimal Value { get; set; }

    [JsonProperty("missingKeyBehavior")]
    public string MissingKeyBehavior { get; set; }
}

public class SharedMemoryNumberValueDto
{
    [JsonProperty("value")]
    public decimal? Value { get; set; }

    [JsonProperty("typeCode")]
    public string TypeCode { get; set; }
}
