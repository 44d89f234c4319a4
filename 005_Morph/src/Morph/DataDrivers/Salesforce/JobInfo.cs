/*
 * Json shapes for creating a Salesforce bulk job (object, operation, external id field) and for
 * reading back its id, state, record counts, content URL and error message.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.Salesforce
{
	public class JobInfo
	{
		[JsonProperty("object")]
		public string ObjectName { get; set; }

		[JsonProperty("operation")]
		public OperationType Operation { get; set; }

		[JsonProperty("externalIdFieldName")]
		public string ExternalIdFieldName { get; set; }
	}

	public class JobInfoResult
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("state")]
		public JobState State { get; set; }

		/// <summary>
		/// The count is nullable, so a response that leaves it out can be told apart from a count
		/// of zero records.
		/// </summary>
		[JsonProperty("numberRecordsFailed")]
		public long? FailedRecordCount { get; set; }

		[JsonProperty("numberRecordsProcessed")]
		public long? ProcessedRecordCount { get; set; }

		[JsonProperty("contentUrl")]
		public string ContentUrl { get; set; }

		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }
	}
}
