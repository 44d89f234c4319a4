/*
 * Builds the request body for appending to a dataset. The append mode is sent as its enum name,
 * and encryption settings are attached only when the mode is not None.
 */
using Morph.DataDrivers.ExtendedMorphSdk.Dto;

namespace Morph.DataDrivers.ExtendedMorphSdk.Mappers;

public static class DatasetOpsMapper
{
    public static AppendDatasetDto ToAppendDto(Hibc.DatasetEncryptionMode encryptionMode, string? encryptionPassword, string[]? columnNames, CSContracts.DatasetAppendMode appendMode) => new()
    {
        AppendMode = appendMode.ToString(),
        EncryptionMode = ToDto(encryptionMode, encryptionPassword, columnNames),
    };
    
    /// <summary>
    /// The mode itself is not copied into the DTO. The DTO's presence stands for encryption, and
    /// None gives null.
    /// </summary>
    private static EncryptionModeDto? ToDto(Hibc.DatasetEncryptionMode mode, string? password, string[]? columns) =>
        mode switch
        {
            Hibc.DatasetEncryptionMode.None => null,
            _ => new EncryptionModeDto
            {
                EncryptionPassword = password,
                ColumnNames = columns,
            }
        };
}
