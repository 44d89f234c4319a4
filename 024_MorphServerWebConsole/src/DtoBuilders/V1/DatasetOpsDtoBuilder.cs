/*
 * Turns an append-dataset DTO and two file paths into a dataset append request. It parses the
 * append mode text and picks an encryption descriptor. The DTO must be non-null, because its
 * fields are read directly.
 */
using Morph.CSContracts;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.Dto.V1.DatasetOperations;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class DatasetOpsDtoBuilder
{
  public static DatasetAppendRequest ToAppendDatasetRequest(
    string destFilePath,
    string appendixFilePath,
    AppendDatasetDto dto)
  {
    return new DatasetAppendRequest()
    {
      TargetDsetFilePath = destFilePath,
      AppendixDsetFilePath = appendixFilePath,
      AppendMode = DatasetOpsDtoBuilder.FromAppendModeTypeCode(dto.AppendMode),
      EncryptionModeDescriptor = DatasetOpsDtoBuilder.FromEncryptionModeDto(dto.EncryptionMode)
    };
  }

  /// <summary>
  /// Parsing ignores case. A null, empty or unrecognized value throws ArgumentException, and the
  /// message includes the value given.
  /// </summary>
  private static DatasetAppendMode FromAppendModeTypeCode(string appendMode)
  {
    DatasetAppendMode result;
    // Enum.TryParse also accepts numeric strings, so a number that names no defined mode is
    // refused here like unknown text.
    if (!Enum.TryParse<DatasetAppendMode>(appendMode, true, out result) || !Enum.IsDefined(typeof(DatasetAppendMode), result))
    {
      throw new ArgumentException("Unknown append mode: " + appendMode);
    }
    return result;
  }

  private static DatasetEncryptionDescriptor FromEncryptionModeDto(
    EncryptionModeDto dtoEncryptionMode)
  {
    // Without a password there is no encryption, whatever columns are listed. With a password, a
    // non-empty column list encrypts only those columns, and a null or empty list encrypts the
    // whole dataset; for example, a password with no columns gives Full.
    if (dtoEncryptionMode == null || string.IsNullOrEmpty(dtoEncryptionMode.EncryptionPassword))
    {
      return new DatasetEncryptionDescriptor.Disabled();
    }
    string[] columnNames = dtoEncryptionMode.ColumnNames;
    return columnNames != null && columnNames.Any() ? new DatasetEncryptionDescriptor.Columns(dtoEncryptionMode.ColumnNames, dtoEncryptionMode.EncryptionPassword) : new DatasetEncryptionDescriptor.Full(dtoEncryptionMode.EncryptionPassword);
  }
}
