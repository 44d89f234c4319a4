using System.Collections.Generic;

internal static class DictionaryExtensions {
/// <summary>
/// Adds a pair of string key and string value into a Dictionary. Skips empty key or values.
/// </summary>
public static void SetIfNotEmpty(this Dictionary<string,string> dictionary,string key,string value)
{if(dictionary!=null&&key!=null
&&!string.IsNullOrEmpty(value)
)
dictionary[key]=value;}
/// <summary>
/// Returns a value for the given key from Dictionary with the specified type.
/// </summary>
public static string GetStringOrDefault(this Dictionary<string,string> dictionary,string key,string defaultValue)
{if(dictionary==null)
return defaultValue;if(dictionary.TryGetValue(key,out string?value))
return value;return defaultValue;
}
/// <summary>
/// Returns a value for the given key from Dictionary with the specified type.
/// </summary>
public static System.Nullable<int> GetIntOrDefault(this Dictionary<string,string> dictionary,string key,System.Nullable<
int> defaultValue){
// A missing dictionary, a missing key or a value that does not parse as int all give defaultValue;
// "12" gives 12, "abc" gives the default.
if(dictionary==null)
return defaultValue;if(dictionary.TryGetValue(key,out string?value))
{if(int.TryParse(value,out int number))
return number;
return defaultValue;
}
return defaultValue;
}
/// <summary>
/// Merges the provided dictionary into the specified target dictionary
/// </summary>
public static void
MergeFrom(this Dictionary<string,string> target,IDictionary<string,string> source)
{if(target!=null&&source!=null){foreach(KeyValuePair<string,string> pair in source)
target[pair.Key]=pair.Value;}}
}
