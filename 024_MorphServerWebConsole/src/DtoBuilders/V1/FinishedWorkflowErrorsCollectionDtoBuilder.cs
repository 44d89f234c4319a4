/*
 * Converts the error XML stored with a finished run into an errors collection DTO, but only when
 * the result is exactly "Failure" and the XML is present; any other case yields an empty DTO. The
 * XML either carries a root ErrorCode attribute, which is reported as a single error, or Error
 * child elements, which become items alongside the truncation and count attributes from the root.
 * Any exception while reading is caught and reported as an error with code "Other".
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using System;
using System.Linq;
using System.Xml.Linq;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FinishedWorkflowErrorsCollectionDtoBuilder
    {
        public static WorkflowErrorsCollectionDto ToDto(string result, Microsoft.FSharp.Core.FSharpOption<string> runsessionResultDetailXml)
        {
            // The string comparison is ordinal and case-sensitive, so a result such as "failure"
            // skips parsing and returns the empty DTO.
            if (result == "Failure" && OptionExt.IsSome(runsessionResultDetailXml))
            {
                try
                {
                    var errorsDoc = XElement.Parse(runsessionResultDetailXml.Value);
                    var generalErr = XmlUtil.GetXAttributeValue(errorsDoc, "ErrorCode");
                    // A non-empty root ErrorCode takes precedence: the text of the Error child
                    // becomes the message, and no items are built.
                    if (!string.IsNullOrEmpty(generalErr))
                    {
                        return new WorkflowErrorsCollectionDto()
                        {
                            Error = new EventPayloadErrorDto()
                            {
                                ErrorCode = generalErr,
                                ErrorMessage = XmlUtil.GetXElementValue(errorsDoc, "Error")
                            }
                        };
                    }
                    var errors = (errorsDoc.Elements("Error")?.Select(x => new ErrorsCollectionItemDto()
                    {
                        Message = XmlUtil.GetXElementValue(x, "Message"),
                        Location = XmlUtil.GetXElementValue(x, "Location"),
                    }))?.ToArray() ?? new ErrorsCollectionItemDto[0];

                    var errorsCollectionDto = new WorkflowErrorsCollectionDto()
                    {
                        Values = errors,
                        CollectionTruncated = XmlUtil.GetXAttributeBoolValue(errorsDoc, "CollectionTruncated"),
                        Count = XmlUtil.GetXAttributeIntValue(errorsDoc, "Count"),
                        TotalCount = XmlUtil.GetXAttributeIntValue(errorsDoc, "TotalCount"),
                    };

                    return errorsCollectionDto;
                }
                catch (Exception ex)
                {
                    // ex.ToString() includes the exception type, message and stack trace, so the
                    // whole failure text lands in ErrorMessage.
                    return new WorkflowErrorsCollectionDto()
                    {
                        Error = new EventPayloadErrorDto()
                        {
                            ErrorCode = "Other",
                            ErrorMessage = ex.ToString()
                        }
                    };
                }
            }
            return new WorkflowErrorsCollectionDto();
        }
    }
}
