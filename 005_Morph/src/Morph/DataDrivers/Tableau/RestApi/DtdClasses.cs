/*
 * Defines three exceptions for Tableau REST API code: an extract refresh task that was not found,
 * an error reported by the server with its code, summary and detail, and a method whose required
 * API version is described in the message.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;
using static Morph.DataDrivers.Tableau.RestApi.DTO.Error;

namespace Morph.DataDrivers.Tableau.RestApi
{

    public class ExtractRefreshTaskNotFoundException : Exception
    {
        /// <summary>
        /// Passes the task's TaskType and Name to the type-and-name constructor, so both
        /// constructors produce the same message.
        /// </summary>
        public ExtractRefreshTaskNotFoundException(TableauTask taskParams) : this(taskParams.TaskType, taskParams.Name)
        {
            
        }


        public ExtractRefreshTaskNotFoundException(CSContracts.TableauTaskType type, string datasetOrWorkbookName)
            : base($"Extract refresh task for {type.ToString()} '{datasetOrWorkbookName}' was not found.")
        {
        }
    }

    public class TableauServerException : Exception
    {
        private readonly string _code, _summary, _detail;

        public string Code
        {
            get { return this._code; }
        }

        public string Summary
        {
            get { return this._summary; }
        }

        public string Detail
        {
            get { return this._detail; }
        }

        public TableauServerException(RestApi.DTO.Error error) : this(error.Code, error.Summary, error.Detail)
        {
        }


        /// <summary>
        /// The base message is built before validation. For example, code "400011", summary "Bad
        /// request" and detail "X" give "Bad request.\r\n\r\n&gt;&gt;&gt;&gt;&gt;&gt;&gt;&gt;&gt;
        /// Error code 400011:\r\n\r\nX". Any empty part then throws ArgumentException instead of
        /// creating the exception.
        /// </summary>
        public TableauServerException(string code, string summary, string detail) 
            : base($"{summary}.\r\n\r\n>>>>>>>>> Error code {code}:\r\n\r\n{detail}")
        {
            if (String.IsNullOrEmpty(code))
                throw new ArgumentException(RestApiWriter.ErCodeCouldNotBeEmpty);

            if (String.IsNullOrEmpty(summary))
                throw new ArgumentException(RestApiWriter.ErSummaryCouldNotBeEmpty);

            if (String.IsNullOrEmpty(detail))
                throw new ArgumentException(RestApiWriter.ErDetailsCouldNotBeEmpty);

            this._code = code;
            this._summary = summary;
            this._detail = detail;
        }

        public static class ErrorCodes
        {
            public const string PUBLISHING_ERROR = "400011";
        }
    }

    public class MethodNotSupportedException : Exception
    {
        /// <summary>
        /// The message is first passed through StringUtil.RemoveIfEndsWith with ". ". The version
        /// description is then appended after ", which requires ".
        /// </summary>
        public MethodNotSupportedException(string message, Version requiredApiVersion)
              : base($"{StringUtil.RemoveIfEndsWith(message, ". ")}, which requires {RequiredApiVersionDescription(requiredApiVersion)}")
        {
        }

        private static string RequiredApiVersionDescription(Version requiredApiVersion)
        {
            // When matchingApiVersion returns a version, that version's major and minor numbers
            // are shown. Otherwise the required version is used, so 3.4 with no match gives
            // "Tableau API 3.4-compatible server.".
            Version matchedApiVersion = TableauApiVersions.matchingApiVersion(requiredApiVersion);
            if (matchedApiVersion != null)
                return $"Tableau API {matchedApiVersion.Major}.{matchedApiVersion.Minor}";
            else
                return $"Tableau API {requiredApiVersion.Major}.{requiredApiVersion.Minor}-compatible server.";
        }
    }

}
