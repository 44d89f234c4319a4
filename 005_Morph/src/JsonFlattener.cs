/*
 * Flattens parsed JSON tokens into rows through the inherited column builder. Scalar values are
 * registered directly, and arrays recurse with an extended path. Each object starts from a copy of
 * its parent's collected values, adds its own flattened properties, expands its arrays, and may
 * then be registered as a row.
 */
using System.Collections.Generic;
using System.Threading;

using Morph.DataDrivers.Json.Parsers;

using Newtonsoft.Json.Linq;

internal sealed class JsonFlattener:JsonParserBase {
protected override void _ProcessJTokens(IList<JToken> tokens,CancellationToken cancellationToken)
{
Dictionary<string,JValue> values=new Dictionary<string,JValue>();ProcessTokens(values,tokens,string.Empty,cancellationToken);
}
private void ProcessTokens(Dictionary<string,JValue> values,IList<JToken> tokens,string path,CancellationToken cancellationToken)
{string prefix=tokens is JArray?path+StringResolver.Lookup(-1523434308):path;if(tokens.Count==0&&tokens is JArray)
{
columnBuilder.RegisterArray(prefix,false);
}for(int i=0;i<tokens.Count;i++)
{
cancellationToken.ThrowIfCancellationRequested();
JToken token=tokens[i];switch(token)
{
case JValue jValue:
columnBuilder.RegisterValue(values,jValue,prefix);break;case JObject jObject:
ProcessObject(values,jObject,prefix,cancellationToken);break;
case JArray jArray:
ProcessTokens(values,jArray,prefix,cancellationToken);break;
}}}
private static void CollectProperties(Dictionary<string,JValue> values,Dictionary<string,JArray> arrays,JObject obj,string path,CancellationToken cancellationToken)
{string parent=path;foreach(JProperty property in obj.Properties())
{cancellationToken.ThrowIfCancellationRequested();string propertyPath=JsonPathHelper.Join(parent,property.Name,true);
switch(property.Value){case JValue jValue:
values.Add(propertyPath,jValue);break;
case JArray jArray:arrays.Add(propertyPath,jArray);break;
case JObject jObject:CollectProperties(values,arrays,jObject,propertyPath,cancellationToken);break;}}}
private void ProcessObject(Dictionary<string,JValue> values,JObject obj,string path,CancellationToken cancellationToken)
{Dictionary<string,JValue> rowValues=new Dictionary<string,JValue>(values);Dictionary<string,JArray> arrays=new Dictionary<string,JArray>();
// The copy keeps sibling objects from seeing each other's values. The row is registered only if
// columnBuilder.Count() is unchanged after the arrays are expanded and this object added at least
// one value.
int valueCount=rowValues.Count;int columnCount=columnBuilder.Count();CollectProperties(rowValues,arrays,obj,path,cancellationToken);if(arrays.Count>0)
{foreach(KeyValuePair<
string,JArray> array in arrays)
{ProcessTokens(rowValues,array.Value,array.Key,cancellationToken);}}if(columnCount==columnBuilder.Count()&&valueCount!=rowValues.Count)
columnBuilder.RegisterValue(rowValues);}
}
