/*
 * Translates a project's details between the agent RPC DTOs and the server's file-system models,
 * in both directions. The public details converters pass each assignable and calculated parameter
 * through the per-parameter overloads. They map the result-table evaluation through private
 * helpers and delegate signature verification to ProjectSignatureVerificationResultDtoBuilder.
 * Parameters are dispatched on their concrete subtype, and small helpers convert value-list items
 * and column-selector modes. The converters keep no state and throw NotSupportedException for a
 * subtype or enum value with no case.
 */
using System;
using System.Linq;
using Morph.AgentContracts.RPCModels.ProjectServices;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
///     Converter DTOs to model and vice versa
/// </summary>
public static class MorphProjectDetailsDtoBuilder
{
    /// <summary>
    /// A null dto throws ArgumentNullException; every entry in both parameter arrays goes through
    /// ToModel(MorphParameterDto), so one null or unknown entry fails the whole conversion.
    /// </summary>
    public static MorphProjectDetails ToModel(MorphProjectDetailsDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // Select(ToModel) binds to the overload matching the element type, so the arrays use the
        // parameter converter while ResultTable uses the evaluation converter.
        return new MorphProjectDetails(
            dto.AssignableParameters.Select(ToModel).ToArray(),
            dto.CalculatedParameters.Select(ToModel).ToArray(),
            dto.AcceptsUploads,
            dto.DefaultNote,
            dto.FullPath,
            ToModel(dto.ResultTable),
            ProjectSignatureVerificationResultDtoBuilder.ToModel(dto.ProjectSignatureVerificationResult));
    }

    /// <summary>
    /// Picks the model by the DTO's concrete subtype: Success keeps its ResultTable and Error keeps
    /// its ErrorMessage.
    /// </summary>
    private static ProjectResultTableEvaluationResult ToModel(ProjectResultTableEvaluationResultDto evaluation)
    {
        switch (evaluation)
        {
            case ProjectResultTableEvaluationResultDto.Success res:
                return new ProjectResultTableEvaluationResultSuccess(res.ResultTable);

            case ProjectResultTableEvaluationResultDto.Error err:
                return new ProjectResultTableEvaluationResultError(err.ErrorMessage);

            // A missing evaluation is treated like an explicit Skipped, so a DTO with no
            // ResultTable still yields a non-null model value.
            case null:
            case ProjectResultTableEvaluationResultDto.Skipped:
                return new ProjectResultTableEvaluationResultSkipped();

            // Any other subtype stops the conversion instead of being silently dropped.
            default:
                throw new NotSupportedException(
                    $"specified {nameof(ProjectResultTableEvaluationResultDto)} type is not supported.");
        }
    }

    /// <summary>
    /// Mirror of the DTO-to-model conversion: a null model throws, each parameter goes through
    /// ToDto(MorphParameter), and signature verification is delegated.
    /// </summary>
    public static MorphProjectDetailsDto ToDto(MorphProjectDetails model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new MorphProjectDetailsDto
        {
            DefaultNote = model.DefaultNote,
            FullPath = model.FullPath,
            AssignableParameters = model.AssignableParameters.Select(ToDto).ToArray(),
            CalculatedParameters = model.CalculatedParameters.Select(ToDto).ToArray(),
            AcceptsUploads = model.AcceptsUploads,
            ProjectSignatureVerificationResult =
                ProjectSignatureVerificationResultDtoBuilder.ToDto(model.ProjectSignatureVerificationResult),
            ResultTable = ToDto(model.ResultTable)
        };
    }

    /// <summary>
    /// Inverse of the private evaluation ToModel, with the same three outcomes.
    /// </summary>
    private static ProjectResultTableEvaluationResultDto ToDto(ProjectResultTableEvaluationResult evaluation)
    {
        switch (evaluation)
        {
            case ProjectResultTableEvaluationResultSuccess res:
                return new ProjectResultTableEvaluationResultDto.Success { ResultTable = res.ResultTable };
            case ProjectResultTableEvaluationResultError res:
                return new ProjectResultTableEvaluationResultDto.Error { ErrorMessage = res.ErrorMessage };
            // Null collapses to Skipped here too, so a null evaluation becomes Skipped after one
            // round trip and stays Skipped after that.
            case null:
            case ProjectResultTableEvaluationResultSkipped:
                return new ProjectResultTableEvaluationResultDto.Skipped();
            default:
                throw new NotSupportedException(
                    $"specified {nameof(ProjectResultTableEvaluationResult)} type is not supported.");
        }
    }

    /// <summary>
    /// Copies Value and Label of one list entry; a null entry in a FixedList or MultipleChoice
    /// Values array throws ArgumentNullException from here.
    /// </summary>
    private static MorphParameterValueListItem ToModel(ParameterValueListItemDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        return new MorphParameterValueListItem(dto.Value, dto.Label);
    }

    private static ParameterValueListItemDto ToDto(MorphParameterValueListItem model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new ParameterValueListItemDto
        {
            Label = model.Label,
            Value = model.Value
        };
    }

    /// <summary>
    /// Creates the model subtype matching the DTO subtype and passes the shared Name, DisplayName,
    /// Note and StringValue to every constructor. The model's value comes from StringValue; the
    /// typed Value fields that ToDto writes on some DTO subtypes are not read here.
    /// </summary>
    public static MorphParameter ToModel(MorphParameterDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        MorphParameter ret;
        switch (dto)
        {
            case MorphParameterDto.Calculated:
                ret = new MorphParameterCalculated(dto.Name, dto.DisplayName, dto.Note, dto.StringValue);
                break;

            case MorphParameterDto.Checkbox:
                ret = new MorphParameterCheckbox(dto.Name, dto.DisplayName, dto.Note, dto.StringValue);
                break;

            case MorphParameterDto.Date:
                ret = new MorphParameterDate(dto.Name, dto.DisplayName, dto.Note, dto.StringValue);
                break;

            case MorphParameterDto.FilePath:
                ret = new MorphParameterFilePath(dto.Name, dto.DisplayName, dto.Note, dto.StringValue);
                break;

            case MorphParameterDto.FixedList parameter:
                ret = new MorphParameterFixedList(dto.Name, dto.DisplayName, dto.Note, dto.StringValue,
                    parameter.Values.Select(ToModel).ToArray());
                break;

            case MorphParameterDto.FolderPath:
                ret = new MorphParameterFolderPath(dto.Name, dto.DisplayName, dto.Note, dto.StringValue);
                break;

            case MorphParameterDto.Text p:
                ret = new MorphParameterText(dto.Name, dto.DisplayName, dto.Note, dto.StringValue, p.MultiLine);
                break;

            // Example: a MultipleChoice DTO with SeparatorString "," and two Values gives a model
            // holding that separator and two MorphParameterValueListItem objects.
            case MorphParameterDto.MultipleChoice p:
                ret = new MorphParameterMultipleChoice(dto.Name, dto.DisplayName, dto.Note, dto.StringValue,
                    p.SeparatorString, p.Values.Select(ToModel).ToArray());
                break;

            // Upload limits (allowed extensions, file-type restriction, file counts, size in KB)
            // pass through unchanged, with no range checks here.
            case MorphParameterDto.UploadsParameter p:
                ret = new MorphParameterUploads(dto.Name, dto.DisplayName, dto.Note, dto.StringValue,
                    p.AllowedExtensions, p.RestrictFileTypes, p.MaxFileCount,
                    p.MinFileCount, p.MaxFileSizeKb);
                break;

            // The DTO mode is translated through ToCsMode, which throws for anything other than
            // SingleColumn and MultipleColumn.
            case MorphParameterDto.ColumnSelector p:
                ret = new MorphParameterColumnSelector(dto.Name, dto.DisplayName, dto.Note, dto.StringValue, ToCsMode(p.Mode),
                    p.SeparatorString
                );
                break;

            // A DTO subtype without a case throws rather than producing a generic parameter.
            default:
                throw new NotSupportedException("specified MorphParameterDto parameter type is not supported.");
        }

        return ret;
    }

    /// <summary>
    /// Chooses the DTO subtype from the model subtype and fills only its type-specific fields
    /// inside the switch; the fields common to all parameters are set once after it.
    /// </summary>
    public static MorphParameterDto ToDto(MorphParameter model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        MorphParameterDto ret;
        switch (model)
        {
            // Calculated and Date DTOs carry no typed value; their value travels only in
            // StringValue, set below.
            case MorphParameterCalculated:
                ret = new MorphParameterDto.Calculated();
                break;

            // The checkbox state is sent as the typed Value taken from Checked, alongside
            // StringValue.
            case MorphParameterCheckbox m:
                ret = new MorphParameterDto.Checkbox
                {
                    Value = m.Checked
                };
                break;

            case MorphParameterDate:
                ret = new MorphParameterDto.Date();
                break;

            case MorphParameterFilePath m:
                ret = new MorphParameterDto.FilePath
                {
                    Value = m.Value
                };
                break;

            case MorphParameterFixedList m:
                ret = new MorphParameterDto.FixedList
                {
                    Value = m.Value,
                    Values = m.PossibleValues.Select(ToDto).ToArray()
                };
                break;

            case MorphParameterFolderPath m:
                ret = new MorphParameterDto.FolderPath
                {
                    Value = m.Value
                };
                break;

            case MorphParameterText m:
                ret = new MorphParameterDto.Text
                {
                    Value = m.Value,
                    MultiLine = m.MultiLine
                };
                break;

            // SelectedValues goes into Value, and the possible values are converted with
            // ToDto(MorphParameterValueListItem).
            case MorphParameterMultipleChoice m:
                ret = new MorphParameterDto.MultipleChoice
                {
                    Value = m.SelectedValues,
                    Values = m.PossibleValues.Select(ToDto).ToArray(),
                    SeparatorString = m.SeparatorString
                };
                break;

            // The uploads DTO receives the limits but no typed Value.
            case MorphParameterUploads m:
                ret = new MorphParameterDto.UploadsParameter
                {
                    AllowedExtensions = m.AllowedExtensions,
                    RestrictFileTypes = m.RestrictFileTypes,
                    MaxFileCount = m.MaxFileCount,
                    MaxFileSizeKb = m.MaxFileSizeKB,
                    MinFileCount = m.MinFileCount
                };
                break;

            case MorphParameterColumnSelector m:
                ret = new MorphParameterDto.ColumnSelector
                {
                    Value = m.Value,
                    Mode = ToDtoMode(m.Mode),
                    SeparatorString = m.SeparatorString
                };
                break;

            default:
                throw new NotSupportedException("specified MorphParameter parameter type is not supported.");
        }

        // Reached only when a case matched, because default throws. For example, a Text model with
        // MultiLine true ends as a Text DTO with Value, MultiLine and these four shared fields.
        ret.DisplayName = model.DisplayName;
        ret.Name = model.Name;
        ret.StringValue = model.StringValue;
        ret.Note = model.Note;
        return ret;
    }

    /// <summary>
    /// Maps the CSContracts column-selector mode to the DTO enum; any other value, including an
    /// undefined cast, throws NotSupportedException naming the value.
    /// </summary>
    private static ColumnSelectorModeDto ToDtoMode(CSContracts.ColumnSelectorParameterMode mode)
    {
        switch (mode)
        {
            case CSContracts.ColumnSelectorParameterMode.SingleColumnSelector:
                return ColumnSelectorModeDto.SingleColumn;
            case CSContracts.ColumnSelectorParameterMode.MultipleColumnSelector:
                return ColumnSelectorModeDto.MultipleColumn;
            default:
                throw new NotSupportedException($"Unsupported {nameof(CSContracts.ColumnSelectorParameterMode)}: {mode}");
        }
    }

    /// <summary>
    /// Reverse of ToDtoMode with the same two pairs, so a mode survives a round trip unchanged.
    /// </summary>
    private static CSContracts.ColumnSelectorParameterMode ToCsMode(ColumnSelectorModeDto mode)
    {
        switch (mode)
        {
            case ColumnSelectorModeDto.SingleColumn:
                return CSContracts.ColumnSelectorParameterMode.SingleColumnSelector;
            case ColumnSelectorModeDto.MultipleColumn:
                return CSContracts.ColumnSelectorParameterMode.MultipleColumnSelector;
            default:
                throw new NotSupportedException($"Unsupported {nameof(ColumnSelectorModeDto)}: {mode}");
        }
    }
}
