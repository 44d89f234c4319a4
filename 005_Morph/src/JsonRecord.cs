using Newtonsoft.Json.Linq;

/// <summary>
/// An indexed JSON array.
/// </summary>
internal sealed record JsonRecord(int Index, JArray Payload);
