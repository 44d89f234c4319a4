using Morph.CSContracts;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Thin adapter that translates ServiceNow's Batch API wire format into
/// the existing <see cref="IntegratorRequestService"/> POST machinery.
/// Construction and transport concerns stay in <see cref="IntegratorRequestService"/>
/// -- this class only knows how to compose a Batch body from a list of
/// pending writes and how to split the response back into per-write outcomes.
/// </summary>
internal sealed class ServiceNowExportClient(
	IntegratorRequestService integratorRequestService,
	Func<string, IEnumerable<(string name, string value)>, string> buildUrl)
{
	/// <summary>
	/// Parsed Batch response, projected to just the fields the writer code
	/// needs. Built inside this class so the caller never has to know the
	/// wire shape of a sub-response.
	/// </summary>
	internal sealed record ExportItemResult(
		int Id,
		string Message)
	{
		/// <summary>
		/// Success is encoded as a blank Message, so callers must check this instead of a separate
		/// flag.
		/// </summary>
		public bool HasNoMessage => string.IsNullOrWhiteSpace(Message);
	}

	/// <summary>
	/// Pending caller intent passed into the Batch builder. <see cref="Name"/>
	/// carries the sys_id of the record the sub-request addresses directly.
	/// </summary>
	internal sealed record ExportItem(int Id, string Name, JObject Payload);

	internal async Task<IReadOnlyCollection<ExportItemResult>> ExportAsync(
		string exportTarget, IReadOnlyCollection<ExportItem> items, ServiceNowExportMode exportMode, CancellationToken cancellationToken)
	{
		var requestBody = BuildBody(exportTarget, items, exportMode);
		var responseJson = await PostBatch(requestBody, cancellationToken);
		return ParseResults(responseJson, items);
	}

	internal async Task<IReadOnlyCollection<ExportItemResult>> SubmitItemsAsync(
		string exportTarget, IReadOnlyCollection<ExportItem> items, CancellationToken cancellationToken)
	{
		JArray subRequests = [];
		foreach (var item in items)
		{
			// Every item is PATCHed by its Name as sys_id, whatever the export mode; a blank Name
			// yields a path ending in "/".
			var url = ResolveUrl(BuildRecordPath(exportTarget, item.Name), BuildQueryParams());
			subRequests.Add(BuildSubRequest(item, url, "PATCH", true));
		}
		var requestBody = WrapSubRequests(subRequests);
		var responseJson = await PostBatch(requestBody, cancellationToken);
		return ParseResults(responseJson, items);
	}

	internal async Task<IReadOnlyCollection<ExportItemResult>> SubmitDefaultItemsAsync(
		string exportTarget, IReadOnlyCollection<ExportItem> items, CancellationToken cancellationToken)
	{
		JArray subRequests = [];
		foreach (var item in items)
		{
			var url = ResolveUrl(BuildRecordPath(exportTarget, item.Name), []);
			// Deletes send no body and no query parameters, only the record path.
			subRequests.Add(BuildSubRequest(item, url, "DELETE", false));
		}
		var requestBody = WrapSubRequests(subRequests);
		var responseJson = await PostBatch(requestBody, cancellationToken);
		return ParseResults(responseJson, items);
	}

	// Starts the Batch POST to x_996330_easymorph/batch and awaits the JSON body.
	private async Task<JToken> PostBatch(JObject json, CancellationToken cancellationToken)
	{
		// The batch endpoint is the only call made; each write travels inside its body as a
		// sub-request.
		var url = buildUrl("/x_996330_easymorph/batch", []);
		return await integratorRequestService.PostRequest(url).WithBody(new JsonCommand(json)).ExecuteGetJToken(cancellationToken);
	}

	private JObject BuildBody(string tableName, IReadOnlyCollection<ExportItem> items, ServiceNowExportMode mode)
	{
		JArray subRequests = [];
		foreach (var item in items)
		{
			// A blank Name has no record to address, so even in AddOrUpdate mode the item is
			// POSTed to the table as a new record.
			var targetsRecord = mode == ServiceNowExportMode.AddOrUpdate && !string.IsNullOrWhiteSpace(item.Name);
			var queryParams = BuildQueryParams();
			var path = targetsRecord ? BuildRecordPath(tableName, item.Name) : BuildTablePath(tableName);
			var url = ResolveUrl(path, queryParams);
			subRequests.Add(BuildSubRequest(item, url, ResolveMethodVerb(targetsRecord), true));
		}
		return new JObject
		{
			["batch_request_id"] = Guid.NewGuid().ToString("N"),
			[nameof(subRequests)] = subRequests
		};
	}

	private static JObject WrapSubRequests(JArray subRequests) =>
		new JObject
		{
			["batch_request_id"] = Guid.NewGuid().ToString("N"),
			[nameof(subRequests)] = subRequests
		};

	// Query parameters attached to every write sub-request URL.
	private static List<(string name, string value)> BuildQueryParams() =>
		[
			("sysparm_display_value", "false"),
			("sysparm_input_display_value", "false"),
			("sysparm_exclude_reference_link", "true"),
			("sysparm_fields", "sys_id")
		];

	// Headers attached to every sub-request.
	private static JArray BuildSubHeaders() =>
		[
			new JObject { ["name"] = "Content-Type", ["value"] = "application/json" },
			new JObject { ["name"] = "Accept", ["value"] = "application/json" }
		];

	private static JObject BuildSubRequest(ExportItem item, string url, string method, bool includeBody)
	{
		var sub = new JObject
		{
			["id"] = item.Id.ToString(),
			["exclude_response_headers"] = true,
			["headers"] = BuildSubHeaders(),
			["url"] = url,
			["method"] = method
		};
		if (includeBody)
		{
			// The Batch API expects each sub-request body as base64 of the compact UTF-8 JSON
			// payload.
			sub["body"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(item.Payload.ToString(Newtonsoft.Json.Formatting.None)));
		}
		return sub;
	}

	// Sub-requests carry only the path and query of the full URL.
	private string ResolveUrl(string path, IEnumerable<(string name, string value)> queryParams) =>
		new Uri(buildUrl(path, queryParams)).PathAndQuery;

	// Builds the sub-request URL path for a whole table.
	private static string BuildTablePath(string tableName) =>
		"/now_table/" + Uri.EscapeDataString(tableName);

	// Builds the sub-request URL path for a single record addressed by its sys_id.
	private static string BuildRecordPath(string tableName, string sysId) =>
		BuildTablePath(tableName) + "/" + Uri.EscapeDataString(sysId);

	// A sub-request addressing a known record is a PATCH; everything else is a POST.
	private static string ResolveMethodVerb(bool targetsRecord) =>
		targetsRecord
			? "PATCH"
			: "POST";

	// Prefers the error reported inside the base64-encoded sub-response body,
	// falling back to the error field of the sub-response itself.
	private static string ExtractMessage(JToken result)
	{
		var encodedBody = result["body"]?.ToString();
		if (!string.IsNullOrWhiteSpace(encodedBody))
		{
			try
			{
				var bodyText = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encodedBody));
				if (!string.IsNullOrWhiteSpace(bodyText))
				{
					var error = (JToken.Parse(bodyText) as JObject)?["error"] as JObject;
					var message = error?["message"]?.ToString();
					var detail = error?["detail"]?.ToString();
					detail = Flatten(detail);
					message = Flatten(message);
					if (!string.IsNullOrWhiteSpace(detail))
					{
						// A generic "Operation Failed" message says nothing beyond the detail, so
						// only the detail is returned.
						if (string.IsNullOrWhiteSpace(message) || string.Equals(message, "Operation Failed", StringComparison.OrdinalIgnoreCase))
						{
							return detail;
						}
						return message + ": " + detail;
					}
					if (!string.IsNullOrWhiteSpace(message))
					{
						return message;
					}
				}
			}
			catch (FormatException)
			{
			}
			catch (JsonException)
			{
			}
		}
		return Flatten(result["error_message"]?.ToString());
	}

	// Collapses a message onto one line; blank input yields null.
	private static string Flatten(string text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return null;
		}
		return text.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Trim();
	}

	// Splits the Batch response back into one result per submitted write,
	// matching entries to request items by id. Items with no matching response
	// are synthesized as failed so every input always produces an output.
	private static IReadOnlyCollection<ExportItemResult> ParseResults(JToken response, IReadOnlyCollection<ExportItem> items)
	{
		if (response is null)
		{
			// A null token means no JSON body came back at all; this fails the whole batch rather
			// than reporting every item as missing.
			throw new InvalidOperationException("ServiceNow integrator: empty Batch response body.");
		}
		var results = new List<ExportItemResult>();
		var seenIndices = new HashSet<int>();

		if (response["serviced_requests"] is JArray services)
		{
			foreach (var service in services)
			{
				// Sub-request ids are the item Ids as strings, so a non-integer id cannot be
				// matched to any item and aborts the whole parse.
				if (!int.TryParse(service["id"]?.ToString(), out var idx))
				{
					throw new InvalidOperationException(
						"ServiceNow integrator: Batch sub-response missing integer id.");
				}

				seenIndices.Add(idx);

				var statusCode = service["status_code"]?.Value<int?>();
				var error = ExtractMessage(service);
				// Success needs a 2xx status and no extracted error; a missing status code
				// compares false, so the item is treated as failed.
				if (statusCode >= 200 && statusCode < 300 && string.IsNullOrWhiteSpace(error))
				{
					results.Add(new ExportItemResult(idx, null));
				}
				else
				{
					if (string.IsNullOrWhiteSpace(error))
					{
						var statusMessage = service["status_message"]?.ToString();
						if (!string.IsNullOrWhiteSpace(statusMessage))
						{
							// With no error body, the status line is used; with neither, a fixed
							// message still guarantees a non-blank error for a failed item.
							error = statusCode.HasValue ? $"{statusCode.Value}: {statusMessage}" : statusMessage;
						}
						else
						{
							error = statusCode.HasValue
								? $"HTTP {statusCode.Value}"
								: "Batch sub-request failed with no error body and no status code.";
						}
					}
					results.Add(new ExportItemResult(idx, error));
				}
			}
		}

		if (response["unserviced_requests"] is JArray unserviced)
		{
			foreach (var item in unserviced)
			{
				// Entries are either bare ids or objects carrying an id.
				var id = item is JObject objId ? objId["id"]?.ToString() : item.ToString();
				// Add returns false for an id already listed in serviced_requests, so a request
				// reported in both arrays yields only one result.
				if (int.TryParse(id, out var idx) && seenIndices.Add(idx))
				{
					results.Add(new ExportItemResult(idx, "Unserviced by server."));
				}
			}
		}

		// Anything we sent but never saw a response line for is also
		// considered a failure -- caller still expects one result per input.
		foreach (var item in items)
		{
			// Ids are compared as integers; two items sharing an Id get one result between them,
			// and an id the server returns that was never sent is still added.
			if (!seenIndices.Contains(item.Id))
			{
				results.Add(
					new ExportItemResult(item.Id, "Missing from Batch response."));
			}
		}
		// Results follow response order, then unserviced, then missing items, not the order of the
		// input items.
		return results;
	}
}
