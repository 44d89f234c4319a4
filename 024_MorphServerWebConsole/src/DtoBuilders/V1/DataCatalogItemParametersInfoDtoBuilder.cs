/*
 * Builds the parameter info for a data catalog item: typed parameter details, editor info from an
 * optional signature verification, and an optional result table name. It also collects a flat list
 * of error messages from those last two. MapException turns exceptions raised while loading a
 * project into HTTP error results.
 */
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using Morph.Server.WebConsole.Helper;
using Morph.CSContracts.ProjectSignatures;
using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class DataCatalogItemParametersInfoDtoBuilder
{
  public static DataCatalogItemParametersInfoDto ToDto(
    MorphParameter[] parameters,
    ProjectSignatureVerificationResult signatureVerificationResult = null,
    ProjectResultTableEvaluationResult resultTable = null)
  {
    DataCatalogItemParametersInfoDto result = new DataCatalogItemParametersInfoDto();
    // A null array adds nothing. Items are added straight into result.Parameters, so a new DTO
    // must already hold that list.
    if (parameters != null)
    {
      foreach (MorphParameter parameter in parameters)
      {
        // Each parameter's type is detected from its string value in Extended mode, and its note
        // and display name are copied across.
        ProjectTypedParameterDetailsDto typedParameter = TaskDtoBuilder.Detect(parameter, parameter.StringValue, TaskDtoBuilder.ParameterConversationMode.Extended);
        result.Parameters.Add(new MorphProjectParameterItemDto(parameter.Name, typedParameter)
        {
          Note = parameter.Note,
          DisplayName = parameter.DisplayName
        });
      }
    }
    result.EditorInfo = signatureVerificationResult != null ? EditorInfoDtoBuilder.ToDto(signatureVerificationResult) : null;
    // Only a success result gives a table name. An error result, or none, leaves ResultTable null;
    // an error's message goes into Errors instead.
    result.ResultTable = resultTable is ProjectResultTableEvaluationResultSuccess successResult ? new ResultTableEvaluationDto()
    {
      TableName = successResult.ResultTable
    } : null;
    List<string> stringList = new List<string>();
    // Errors holds at most two messages: the editor error text first when it is not blank, then
    // the result table error. Both failing gives two entries; neither gives an empty array, not
    // null.
    if (!string.IsNullOrWhiteSpace(result.EditorInfo?.ErrorText))
      stringList.Add(result.EditorInfo.ErrorText);
    if (resultTable is ProjectResultTableEvaluationResultError evaluationResultTableEvaluationResultError)
      stringList.Add(evaluationResultTableEvaluationResultError.ErrorMessage);
    result.Errors = stringList.ToArray();
    return result;
  }

  public static Microsoft.AspNetCore.Mvc.ObjectResult MapException(Exception ex)
  {
    if (ex == null)
    {
      throw new ArgumentNullException(nameof (ex));
    }
    // A missing file becomes not-found and denied access becomes forbidden. Any other exception
    // becomes a general error that carries its message.
    switch (ex)
    {
      case System.IO.FileNotFoundException _:
        return ErrorResponseBuilder.NotFound("Project not found");
      case UnauthorizedAccessException _:
        return ErrorResponseBuilder.Forbidden("Access to file is forbidden");
      default:
        return ErrorResponseBuilder.GeneralError(ex.Message);
    }
  }
}
