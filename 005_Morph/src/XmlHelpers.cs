/*
 * Small XML and naming utilities: saving an XDocument to a file, formatting boolean attributes,
 * and generating numbered names that avoid those already in use.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;

internal static class XmlHelpers {
public static void SaveXml(string path, XDocument document)
{XmlWriterSettings settings=new XmlWriterSettings();settings.Encoding=new System.Text.UTF8Encoding(false);using(XmlWriter writer=XmlWriter.Create(path,settings)){
document.Save(writer);
}}
public static XAttribute CreateBooleanAttribute(string name,bool value)
{return new XAttribute((XName)name,value?"True" : "False");}
public static string NextUniqueAttributeName(XDocument document,System.Threading.CancellationToken cancellationToken)
{System.Collections.Generic.HashSet<string> existing=new System.Collections.Generic.HashSet<string>(document.Root.Elements(document.Root.GetDefaultNamespace()+
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"columns"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
).Attributes((XName)
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"displayAs"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
).Select(attribute=>attribute.Value));int counter=existing.Count;string name=null;do{cancellationToken.ThrowIfCancellationRequested();
// Bounds the search so the loop ends with an exception once the counter passes 100000.
if(counter>100000)throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"Unable to generate unique column name"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);
counter++;
#pragma warning disable MEN001 // String literal contains potentially misspelled words
name="column_"+counter.ToString();
#pragma warning restore MEN001 // String literal contains potentially misspelled words
}while(existing.Contains(name));return name;}
public static string NextUniqueNameWithPrefix(System.Collections.Generic.IEnumerable<string> fileNames,string prefix,System.Threading.CancellationToken cancellationToken)
{System.Collections.Generic.HashSet<string> existing=new System.Collections.Generic.HashSet<string>(fileNames.Select(fileName=>System.IO.Path.GetFileNameWithoutExtension(fileName)));int counter=existing.Count;string name=null;
do{cancellationToken.ThrowIfCancellationRequested();
if(counter>100000)throw new System.Exception(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"Unable to generate unique column name"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);
counter++;name=prefix+counter.ToString();
}while(existing.Contains(name));return name;}
}
