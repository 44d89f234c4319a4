/*
 * Converts issue attachments between three shapes. Attachment definitions evaluated against an
 * action become IssueAttachmentRpcDto objects, and those DTOs in turn become
 * SetIssueAttachmentRequest variants. AttachmentRpcDtoFromDefinition resolves every expression
 * through the action and uses the two RpcParameterDtoFromValues overloads for parameter lists.
 * AttachmentFromDto goes the other way and hands parameter lists to MapParameterValues, which
 * rebuilds typed values from each value-type tag. Each conversion switches on a type enum and
 * throws for a value it does not handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.AgentContracts.RPCModels.CatalogOperations;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts.Catalog;
using Morph.Server.BusinessLogic.Boards.Issues;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class IssuesAgentDtoBuilder
    {
        /// <summary>
        /// Fills only the DTO fields that belong to the definition's attachment type, and the rest
        /// keep their defaults. Text values are evaluated against the action at call time. The work
        /// is synchronous, so the finished DTO is returned as an already-completed task.
        /// </summary>
        public static Task<IssueAttachmentRpcDto> AttachmentRpcDtoFromDefinition(IssueAttachmentDefinition att,
            ActionBase action)
        {
            var attachment = new IssueAttachmentRpcDto();
            switch (att.Type)
            {
                case IssueAttachmentType.ServerFile:
                    attachment.Type = IssueAttachmentTypeDto.File;
                    attachment.Path = att.ServerFilePath.GetTextValue(action);
                    break;
                case IssueAttachmentType.ServerFolder:
                    attachment.Type = IssueAttachmentTypeDto.Folder;
                    attachment.Path = att.ServerFolderPath.GetTextValue(action);
                    break;
                case IssueAttachmentType.WebLink:
                    attachment.Type = IssueAttachmentTypeDto.WebLink;
                    attachment.Url = att.Url.GetTextValue(action);
                    break;
                case IssueAttachmentType.CatalogAsset:
                    attachment.Type = IssueAttachmentTypeDto.CatalogAsset;
                    // The designator is resolved against the module parameters and the first
                    // input; a result that is the catalog root directory is refused just below.
                    var asset = att.Asset.Materialize(action.Module.Parameters, action.FirstInput);
                    if (asset.IsCatalogRootDirectory)
                        throw new Exception("Root directory is not supported as an attachment.");
                    // A materialized designator here is either the Id form or the Path form. Only
                    // the matching DTO field is set, so a catalog-asset DTO built here carries an
                    // Id or a Path, not both.
                    switch (asset)
                    {
                        case MaterializedAssetDesignator.Id aId:
                            attachment.Id = aId.itemId;
                            break;
                        case MaterializedAssetDesignator.Path aPath:
                            attachment.Path = aPath.itemPath;
                            break;
                        default:
                            throw new Exception("Unexpected asset designation type.");
                    }

                    attachment.ParameterValues = RpcParameterDtoFromValues(att.AssetParameters, action);
                    break;
                case IssueAttachmentType.ServerTask:
                    attachment.Type = IssueAttachmentTypeDto.ServerTask;
                    // The task Id is resolved from the module parameters and the first input, the
                    // same inputs used for catalog assets.
                    attachment.Id = att.ServerTask.GetTaskId(action.Module.Parameters, action.FirstInput);
                    attachment.ParameterValues = RpcParameterDtoFromValues(att.ServerTaskParameters, action);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return Task.FromResult(attachment);
        }

        /// <summary>
        /// Each server task parameter becomes a TextExpression value holding its evaluated text, so
        /// this never produces cell-typed values. An empty collection yields an empty list.
        /// </summary>
        private static List<IssueAttachmentParameterValueDto> RpcParameterDtoFromValues(
            MorphServerTaskParameterCollection taskParameters, ActionBase action)
        {
            return taskParameters.Select(p => new IssueAttachmentParameterValueDto
            {
                Name = p.Name,
                ValueType = AttachmentValueTypeDto.TextExpression,
                ValueRawText = p.Value.GetTextValue(action)
            }).ToList();
        }

        /// <summary>
        /// Same mapping as the overload above, applied to catalog parameters and keyed by
        /// ParameterName instead of Name.
        /// </summary>
        private static List<IssueAttachmentParameterValueDto> RpcParameterDtoFromValues(
            CatalogParameterCollection assetParameters, ActionBase action)
        {
            return assetParameters.Select((p) => new IssueAttachmentParameterValueDto
            {
                Name = p.ParameterName,
                ValueType = AttachmentValueTypeDto.TextExpression,
                ValueRawText = p.Value.GetTextValue(action)
            }).ToList();
        }

        /// <summary>
        /// Builds one typed value per DTO, in input order and keeping duplicates; the list itself
        /// must be non-null for the foreach. TextExpression and CellText both carry ValueRawText,
        /// but into different value types, while CellNothing drops it. Values produced by the
        /// RpcParameterDtoFromValues overloads always come back as RawTextValue.
        /// </summary>
        public static List<IssueAttachmentParameterValue> MapParameterValues(
            List<IssueAttachmentParameterValueDto> dtoValues)
        {
            var parameterValues = new List<IssueAttachmentParameterValue>();
            foreach (var dtoParameter in dtoValues)
            {
                var v = new IssueAttachmentParameterValue()
                {
                    Name = dtoParameter.Name
                };
                switch (dtoParameter.ValueType)
                {
                    case AttachmentValueTypeDto.TextExpression:
                        v.Value = new IssueAttachmentParameterValue.ParameterValue.RawTextValue()
                        {
                            Value = dtoParameter.ValueRawText
                        };
                        break;
                    case AttachmentValueTypeDto.CellText:
                        v.Value = new IssueAttachmentParameterValue.ParameterValue.CellTextValue()
                        {
                            TextContents = dtoParameter.ValueRawText,
                        };
                        break;
                    case AttachmentValueTypeDto.CellNothing:
                        v.Value = new IssueAttachmentParameterValue.ParameterValue.CellNothingValue();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(dtoParameter.ValueType), dtoParameter.ValueType,
                            "Unexpected attachment value type");
                }

                parameterValues.Add(v);
            }

            return parameterValues;
        }

        /// <summary>
        /// Picks the request variant for the DTO's type and copies only the fields that variant
        /// has.
        /// </summary>
        public static SetIssueAttachmentRequest AttachmentFromDto(IssueAttachmentRpcDto dto)
        {
            switch (dto.Type)
            {
                case IssueAttachmentTypeDto.CatalogAsset:
                    // Both Id and Path are copied because, depending on how the asset was
                    // designated, only one of them is set.
                    return new SetIssueAttachmentRequest.SetCatalogAssetReference
                    {
                        Id = dto.Id,
                        Path = dto.Path,
                        ParameterValues = MapParameterValues(dto.ParameterValues),
                    };

                case IssueAttachmentTypeDto.File:
                    return new SetIssueAttachmentRequest.SetFileReference()
                    {
                        Path = dto.Path,
                    };

                case IssueAttachmentTypeDto.Folder:
                    return new SetIssueAttachmentRequest.SetFolderReference()
                    {
                        Path = dto.Path,
                    };

                // Text is taken from the DTO unchanged; AttachmentRpcDtoFromDefinition fills only
                // Url for web links.
                case IssueAttachmentTypeDto.WebLink:
                    return new SetIssueAttachmentRequest.SetWebLinkReference()
                    {
                        Url = dto.Url,
                        Text = dto.Text
                    };

                case IssueAttachmentTypeDto.ServerTask:
                    // A server task is addressed only by its Id, so a null Id throws
                    // ArgumentNullException instead of producing a request with no target.
                    return new SetIssueAttachmentRequest.SetServerTaskReference()
                    {
                        Id = dto.Id ?? throw new ArgumentNullException(nameof(dto.Id),
                            "Server Task attachment must have an Id"),
                        ParameterValues = MapParameterValues(dto.ParameterValues),
                    };

                default:
                    throw new ArgumentOutOfRangeException(nameof(dto.Type), dto.Type,
                        "Unexpected attachment type");
            }
        }
    }
}
