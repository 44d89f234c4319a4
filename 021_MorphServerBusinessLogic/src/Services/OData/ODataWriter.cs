/*
 * Produces three OData v4 documents: a JSON service document listing entity sets, a CSDL XML
 * metadata document built from an EDM model with one entity type and set per dataset, and a JSON
 * page of rows for one dataset. Rows are keyed by a synthetic _RowIndex property that holds each
 * row's absolute index, which the metadata declares as a non-nullable Int64 key. Every writer
 * leaves the caller's stream open.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Morph.CSContracts;
using Morph.FSContracts;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.OData;

/// <summary>Serializes OData documents into a caller-supplied stream.</summary>
public static partial class ODataWriter
{
	public const string JsonContentType = "application/json;odata.metadata=minimal;charset=utf-8";
	public const string XmlContentType = "application/xml;charset=utf-8";
	private const string KeyPropertyName = "_RowIndex";
	/// <summary>
	/// Hard cap on the rows one WriteDataset call writes, whatever top requests.
	/// </summary>
	private const int MaxRowsPerRequest = 1000;
	private const string SchemaNamespace = "TordaNix.OData";

	/// <summary>
	/// OData identifiers may contain letters, digits, and underscores, and must not start with a digit.
	/// </summary>
	public const string IdentifierRulesMessage = "may contain only Latin letters, digits, and underscores, and cannot start with a digit";

	[GeneratedRegex(@"[^A-Za-z0-9_]", RegexOptions.Compiled)]
	private static partial Regex InvalidIdentifierChars();

	private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);

	/// <summary>
	/// Output is indented UTF-8 with no byte-order mark and no XML declaration.
	/// </summary>
	private static readonly XmlWriterSettings XmlSettings = new XmlWriterSettings
	{
		Indent = true,
		OmitXmlDeclaration = true,
		Encoding = Utf8NoBom,
	};

	/// <summary>A minimal IODataResponseMessage backed by a caller-supplied stream.</summary>
	private sealed class StreamResponseMessage : IODataResponseMessage
	{
		private readonly Dictionary<string, string> _headers;
		private readonly Stream _stream;

		public StreamResponseMessage(Stream stream)
		{
			_stream = stream;
			// Header names match case-insensitively, and GetHeader returns null for an absent
			// header.
			_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public IEnumerable<KeyValuePair<string, string>> Headers => _headers;
		public int StatusCode { get; set; }
		public string GetHeader(string headerName) => _headers.GetValueOrDefault(headerName);
		public void SetHeader(string headerName, string headerValue) => _headers[headerName] = headerValue;
		public Stream GetStream() => _stream;
	}

	public static void WriteDataset(Stream stream, ODataDatasetResult result, int skip, int top, string baseUrl)
	{
		var fields = result.Fields;
		var fieldTypes = result.FieldTypes;
		var entitySetName = SanitizeIdentifier(result.DisplayName);
		// Fields are column arrays, so the row count comes from the first column; with no columns
		// the page is empty.
		var rowCount = fields.Length > 0 ? fields[0].Length : 0;
		using var writer = new StreamWriter(stream, Utf8NoBom, 1024, leaveOpen: true);
		using var jsonWriter = new JsonTextWriter(writer);

		jsonWriter.WriteStartObject();
		jsonWriter.WritePropertyName("@odata.context"); jsonWriter.WriteValue($"$metadata#{entitySetName}");
		jsonWriter.WritePropertyName("value"); jsonWriter.WriteStartArray();

		var hasNext = false;
		var emitted = 0;
		var nextSkip = 0;
		// Rows run from skip until the data or the requested top runs out. For skip 0, top 2500
		// and 5000 rows, rows 0 to 999 are written, the cap stops the loop at row 1000, and the
		// next link asks for $skip=1000&$top=1500. With top at most 1000 the loop ends on top
		// first, so no next link is written.
		for (var i = skip; i < rowCount && emitted < top; i++)
		{
			if (emitted >= MaxRowsPerRequest)
			{
				// Request-wide cap: once exhausted, page fetching stops but <next> is still emitted.
				nextSkip = i;
				hasNext = true;
				break;
			}
			emitted++;
			jsonWriter.WriteStartObject();
			jsonWriter.WritePropertyName(KeyPropertyName); jsonWriter.WriteValue(i);
			for (var j = 0; j < fields.Length; j++)
			{
				var field = fields[j];
				jsonWriter.WritePropertyName(SanitizeIdentifier(field.Name));
				WriteValue(jsonWriter, ODataValueConverter.ToODataValue(field[i], fieldTypes[j]));
			}
			jsonWriter.WriteEndObject();
		}
		jsonWriter.WriteEndArray();
		if (hasNext)
		{
			jsonWriter.WritePropertyName("@odata.nextLink");
			jsonWriter.WriteValue($"{baseUrl}?$skip={nextSkip}&$top={top - emitted}");
		}
		jsonWriter.WriteEndObject();
	}

	public static void WriteMetadata(Stream stream, IReadOnlyList<ODataAssetMetadata> datasets)
	{
		var edmModel = BuildEdmModel(datasets);
		using var xmlWriter = XmlWriter.Create(stream, XmlSettings);
		// On failure, all CSDL errors are joined into one exception message.
		if (CsdlWriter.TryWriteCsdl(edmModel, xmlWriter, CsdlTarget.OData, out var errors))
		{
			return;
		}

		var message = string.Join("; ", errors.Select(e => e.ErrorMessage));
		throw new InvalidOperationException("Failed to write OData CSDL: " + message);
	}

	public static void WriteServiceDocument(
		Stream stream,
		string serviceRoot,
		IEnumerable<(string EntitySetName, string EntitySetUrl)> entries)
	{
		var response = new StreamResponseMessage(stream);
		// The JSON content type on the message lets the message writer pick the JSON format for
		// the service document.
		response.SetHeader("Content-Type", "application/json");
		var settings = new ODataMessageWriterSettings
		{
			Version = ODataVersion.V4,
			ODataUri = new ODataUri { ServiceRoot = new Uri(serviceRoot) },
			EnableMessageStreamDisposal = false,
		};
		using var writer = new ODataMessageWriter(response, settings);
		var serviceDocument = new ODataServiceDocument
		{
			EntitySets = entries.Select(e => new ODataEntitySetInfo
			{
				Name = e.EntitySetName,
				Title = e.EntitySetName,
				Url = new Uri(e.EntitySetUrl, UriKind.Relative),
			}).ToList(),
		};
		writer.WriteServiceDocument(serviceDocument);
	}

	/// <summary>
	/// Rejects null or empty names, names starting with a digit, and names containing any character
	/// outside A-Z, a-z, 0-9 and underscore.
	/// </summary>
	public static bool IsValidIdentifier(string name) =>
		!string.IsNullOrEmpty(name) &&
		!char.IsDigit(name[0]) &&
		!InvalidIdentifierChars().IsMatch(name);

	/// <summary>
	/// Never returns an empty string: empty input becomes "_", each disallowed character becomes an
	/// underscore, and a leading digit gets an underscore prefix, so "9 Lives-A" becomes
	/// "_9_Lives_A".
	/// </summary>
	public static string SanitizeIdentifier(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return "_";
		}
		var result = InvalidIdentifierChars().Replace(name, "_");
		if (result.Length > 0 && char.IsDigit(result[0]))
		{
			result = "_" + result;
		}
		return result;
	}

	private static EdmModel BuildEdmModel(IReadOnlyList<ODataAssetMetadata> datasets)
	{
		var model = new EdmModel();
		var container = new EdmEntityContainer(SchemaNamespace, "Default");
		model.AddElement(container);
		foreach (var ds in datasets)
		{
			// Dataset and column names are used here as given, not sanitized, and each dataset
			// name serves as both the entity type name and the entity set name.
			var entityType = new EdmEntityType(SchemaNamespace, ds.Name);
			// Every entity gets the non-nullable Int64 _RowIndex key that WriteDataset fills with
			// the row index; columns are declared nullable.
			var keyProperty = entityType.AddStructuralProperty(KeyPropertyName, EdmPrimitiveTypeKind.Int64, isNullable: false);
			entityType.AddKeys(keyProperty);
			foreach (var column in ds.Columns)
			{
				entityType.AddStructuralProperty(column.Name, ToEdmKind(column.Type), isNullable: true);
			}
			model.AddElement(entityType);
			container.AddEntitySet(ds.Name, entityType);
		}
		return model;
	}

	private static void WriteValue(JsonTextWriter writer, object? value)
	{
		if (value == null)
		{
			writer.WriteNull();
			return;
		}
		writer.WriteValue(value);
	}

	/// <summary>
	/// Export types with no listed mapping are declared as strings.
	/// </summary>
	private static EdmPrimitiveTypeKind ToEdmKind(ODataExportType type) =>
		type switch
		{
			ODataExportType.Logical => EdmPrimitiveTypeKind.Boolean,
			ODataExportType.Integer => EdmPrimitiveTypeKind.Int64,
			ODataExportType.Decimal => EdmPrimitiveTypeKind.Decimal,
			ODataExportType.Date => EdmPrimitiveTypeKind.Date,
			ODataExportType.DateTime => EdmPrimitiveTypeKind.DateTimeOffset,
			ODataExportType.Guid => EdmPrimitiveTypeKind.Guid,
			_ => EdmPrimitiveTypeKind.String,
		};
}
