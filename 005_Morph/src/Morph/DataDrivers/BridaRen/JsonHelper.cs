namespace Morph.DataDrivers.BridaRen;

using System.Text.Json;

/// <summary>
/// The JSON options the BridaRen web client shares between the requests it writes and the replies it
/// reads: the web defaults (camel-case names, names read without regard to case).
/// </summary>
internal static class JsonHelper
{
    private static readonly JsonSerializerOptions commonOptions = new(JsonSerializerDefaults.Web);

    public static JsonSerializerOptions GetCommonOptions() => commonOptions;
}
