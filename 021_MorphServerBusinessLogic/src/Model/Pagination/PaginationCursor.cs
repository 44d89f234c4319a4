namespace Morph.Server.BusinessLogic.Model.Pagination;

using System;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Opaque, base64 JSON container passed to API/UI as <c>nextCursor</c>.
/// DTOs are mapped using compact JSON keys:
/// <c>d</c> = direction, <c>t</c> = timestamp, <c>i</c> = id.
/// </summary>
public class PaginationCursor
{
	/// <summary>
	/// JSON serializer settings shared across cursor encode/decode operations.
	/// </summary>
	private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
	{
		NullValueHandling = NullValueHandling.Ignore,
		DefaultValueHandling = DefaultValueHandling.Ignore,
		Formatting = Formatting.None
	};

	/// <summary>
	/// Timestamp part of the keyset <c>(sortKey, id)</c>.
	/// Null for first page requests.
	/// </summary>
	[JsonProperty("t", NullValueHandling = NullValueHandling.Ignore)]
	public DateTime? Timestamp { get; set; }

	/// <summary>
	/// Stringified GUID part of the keyset.
	/// </summary>
	[JsonProperty("i", NullValueHandling = NullValueHandling.Ignore)]
	public string Id { get; set; }

	/// <summary>
	/// Logical continuation direction from seed cursor.
	/// </summary>
	[JsonProperty("d", NullValueHandling = NullValueHandling.Ignore)]
	public CursorDirection? Direction { get; set; }

	/// <summary>
	/// Encodes this cursor as base64 JSON.
	/// </summary>
	/// <returns>Base64 cursor string.</returns>
	public string Encode()
	{
		// The shared settings drop null and default members. For example, a first-page cursor with
		// only Direction set to its default value encodes to "{}".
		var json = JsonConvert.SerializeObject(this, JsonSettings);
		// Base64 of UTF-8 JSON, so the cursor is opaque, not signed. Clients can craft any values.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
	}

	/// <summary>
	/// Resolves cursor direction with the default direction as fallback.
	/// </summary>
	public static CursorDirection DirectionOrDefault(PaginationCursor cursor)
		=> (cursor?.Direction).GetValueOrDefault();

	/// <summary>
	/// Decodes opaque transport cursor into strongly typed model.
	/// </summary>
	/// <returns>Parsed cursor model or null when decode fails.</returns>
	public static PaginationCursor Decode(string cursor)
	{
		// An empty or null cursor means a first page, not an error.
		if (string.IsNullOrEmpty(cursor))
			return null;

		// Bad Base64 or bad JSON returns null, the same result as no cursor. A corrupted cursor
		// therefore silently restarts from the first page.
		try
		{
			var bytes = Convert.FromBase64String(cursor);
			return JsonConvert.DeserializeObject<PaginationCursor>(Encoding.UTF8.GetString(bytes), JsonSettings);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Creates a cursor from raw keyset values.
	/// </summary>
	public static PaginationCursor FromDateIdKeys(DateTime createdKey, Guid idKey, CursorDirection direction)
		=> new PaginationCursor
		{
			Timestamp = createdKey,
			Id = idKey.ToString(),
			Direction = direction
		};
}

/// <summary>
/// Common cursor-based pagination request parameters.
/// </summary>
public class CursorPaginationParams
{
	/// <summary>
	/// Optional opaque cursor from previous page.
	/// </summary>
	public string Cursor { get; set; }

	/// <summary>
	/// Effective page size.
	/// </summary>
	public int Limit { get; set; } = 50;

	/// <summary>
	/// Parses <see cref="Cursor"/> into typed keyset state.
	/// </summary>
	/// <returns>Parsed cursor model or null for initial request.</returns>
	public PaginationCursor GetParsedCursor()
	{
		// Returns null both when no cursor is given and when the given cursor cannot be decoded.
		// Callers cannot tell these apart.
		if (!string.IsNullOrEmpty(Cursor))
			return PaginationCursor.Decode(Cursor);

		return null;
	}
}
