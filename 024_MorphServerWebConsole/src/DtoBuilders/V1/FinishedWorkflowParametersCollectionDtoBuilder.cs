/*
 * Converts the optional parameters XML of a finished run into a parameters collection DTO. An
 * absent option gives an empty DTO, and a root ErrorCode attribute gives a single error. Otherwise
 * each Param child becomes an item, and the root's truncation and count attributes are copied
 * over. Parse or read failures are caught and returned as an error with code "Other" instead of
 * propagating to the caller.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using System;
using System.Linq;
using System.Xml.Linq;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FinishedWorkflowParametersCollectionDtoBuilder
    {
        public static WorkflowParametersCollectionDto ToDto(Microsoft.FSharp.Core.FSharpOption<string> runsessionPayloadParametersXml)
        {
            if (OptionExt.IsNone(runsessionPayloadParametersXml)) { return new WorkflowParametersCollectionDto(); }

            try
            {
                var paramsDoc = XElement.Parse(runsessionPayloadParametersXml.Value);
                var generalErr = XmlUtil.GetXAttributeValue(paramsDoc, "ErrorCode");
                if (!string.IsNullOrEmpty(generalErr))
                {
                    return new WorkflowParametersCollectionDto()
                    {
                        Error = new EventPayloadErrorDto()
                        {
                            ErrorCode = generalErr,
                            ErrorMessage = XmlUtil.GetXElementValue(paramsDoc, "Error")
                        }
                    };
                }
                // The name, value and a per-item truncated flag come from the n, v and truncated
                // attributes. This per-item flag is separate from the collection-level
                // CollectionTruncated read from the root below.
                var parameters = (paramsDoc.Elements("Param")?.Select(x => new ParametersCollectionItemDto()
                {
                    Name = XmlUtil.GetXAttributeValue(x, "n"),
                    Value = XmlUtil.GetXAttributeValue(x, "v"),
                    Truncated = XmlUtil.GetXAttributeBoolValue(x, "truncated")
                }))?.ToArray() ?? new ParametersCollectionItemDto[0];

                // Count and TotalCount are read from root attributes, not taken from
                // parameters.Length, so they reflect what the XML states even if that differs from
                // the number of Param elements.
                var paramsCollectionDto = new WorkflowParametersCollectionDto()
                {
                    Values = parameters,
                    CollectionTruncated = XmlUtil.GetXAttributeBoolValue(paramsDoc, "CollectionTruncated"),
                    Count = XmlUtil.GetXAttributeIntValue(paramsDoc, "Count"),
                    TotalCount = XmlUtil.GetXAttributeIntValue(paramsDoc, "TotalCount"),
                };

                return paramsCollectionDto;
            }
            catch (Exception ex)
            {
                return new WorkflowParametersCollectionDto()
                {
                    Error = new EventPayloadErrorDto()
                    {
                        ErrorCode = "Other",
                        ErrorMessage = ex.ToString()
                    }
                };
            }
        }
    }
}
