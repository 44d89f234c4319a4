namespace Morph.CSContracts.Util;

public static partial class StringUtil
{
    /// <summary>The value written as JSON text (the server command's task list writes a task's security settings so).</summary>
    public static string SerializeJson(object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);
}
