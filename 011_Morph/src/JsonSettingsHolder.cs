/*
 * Builds one shared JsonSerializerSettings through JsonHelper, so that Json.NET parses date-like
 * strings as DateTime and converts them to UTC. The settings object is mutable, so any change
 * reaches every user.
 */
using Morph.DataServices;
using Newtonsoft.Json;
using System.Diagnostics;

internal static class JsonSettingsHolder
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly JsonSerializerSettings JsonSettings;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int SettingsCounter;

  static JsonSettingsHolder()
  {
    JsonSettingsHolder.JsonSettings = JsonHelper.createJsonSerializerSettings(DateParseHandling.DateTime, DateTimeZoneHandling.Utc);
  }
}
