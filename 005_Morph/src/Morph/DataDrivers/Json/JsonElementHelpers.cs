/*
 * Helpers around System.Text.Json that classify elements, parse a string into exactly one element
 * and serialize elements back to text. JsonElementWriter wraps a Utf8JsonWriter over a
 * MemoryStream. WriteElement recurses through objects and arrays and copies scalars as raw text,
 * while WriteNewValue turns Cell values into JSON values. Text cells that look like JSON
 * containers are parsed and embedded as nested JSON. Callers create a writer, issue writes, call
 * GetJson to flush and decode the buffer, and then dispose it.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Json;

public static class JsonElementHelpers
{
  /// <summary>
  /// Only Object and Array count as containers. Undefined and any unlisted kind are neither
  /// container nor value.
  /// </summary>
  public static bool IsContainerElement(this JsonElement element)
  {
    Boolean isContainer = element.ValueKind switch
    {
      JsonValueKind.Undefined => false,
      JsonValueKind.Object    => true,
      JsonValueKind.Array     => true,
      JsonValueKind.String    => false,
      JsonValueKind.Number    => false,
      JsonValueKind.True      => false,
      JsonValueKind.False     => false,
      JsonValueKind.Null      => false,
      _                       => false
    };
    return isContainer;
  }

  /// <summary>
  /// The five scalar kinds, including Null, are values. Undefined yields false here, which makes
  /// WriteElement reject it.
  /// </summary>
  public static bool IsValueElement(this JsonElement element)
  {
    Boolean isValue = element.ValueKind switch
    {
      JsonValueKind.Undefined => false,
      JsonValueKind.Object    => false,
      JsonValueKind.Array     => false,
      JsonValueKind.String    => true,
      JsonValueKind.Number    => true,
      JsonValueKind.True      => true,
      JsonValueKind.False     => true,
      JsonValueKind.Null      => true,
      _                       => false
    };
    return isValue;
  }

  public static JsonElement ParseJson(String json, Boolean trimSpaces)
  {
    var strictOptions = new JsonReaderOptions()
    {
      CommentHandling = JsonCommentHandling.Disallow,
      MaxDepth = 0, // default max depth (64)
      AllowTrailingCommas = true
    };

    // Without trimming, whitespace after the value would be left unconsumed and would trigger the
    // exception below.
    if (trimSpaces)
    {
      json = json.Trim();
    }
    var utf8Bytes = Encoding.UTF8.GetBytes(json);
    var jsonSpan = new ReadOnlySpan<byte>(Encoding.UTF8.GetBytes(json));
    var jsonReader = new Utf8JsonReader(jsonSpan, strictOptions);
    // ParseValue reads a single JSON value and stops at its end. Malformed input throws from here.
    JsonElement result = JsonElement.ParseValue(ref jsonReader);
    Int64 usedBytes = jsonReader.BytesConsumed;
    // Content after the first value is rejected. For example, with `{"a":1} x`, 7 of 9 bytes are
    // consumed, so this throws.
    if (usedBytes < utf8Bytes.Length)
    {
      throw new Exception("Not all bytes after parsing the json are consumed, may be not full json string");
    }
    return result;
  }

  public static String GetJson(JsonElement jsonElement, Boolean indentResultJson)
  {
    // OADate conversion is switched off. It only affects WriteNewValue, which is not used on this
    // path.
    using (var writer = new JsonElementWriter(false, indentResultJson))
    {
      // Passing false means a top-level scalar is written without extra padding.
      writer.WriteElement(jsonElement, false);
      return writer.GetJson();
    }
  }
}

public class JsonElementWriter : IDisposable
{
  private readonly Boolean insertOadatesAsDates;
  private readonly MemoryStream memoryStream;
  private readonly Utf8JsonWriter writer;
  /// <summary>
  /// The initializer is always replaced by the constructor argument.
  /// </summary>
  private readonly Boolean indentResultJson = true;
  /// <summary>
  /// Reused by WriteValue to build padded raw text without allocating a new builder per scalar.
  /// </summary>
  private readonly StringBuilder textBuilder = new StringBuilder();

  public JsonElementWriter(Boolean insertOadatesAsDates, Boolean indentResultJson)
  {
    this.insertOadatesAsDates = insertOadatesAsDates;
    this.indentResultJson = indentResultJson;
    // Relaxed escaping leaves non-ASCII and HTML-sensitive characters unescaped. With validation
    // on, the writer throws on structurally invalid sequences.
    var options = new JsonWriterOptions()
    {
      Indented = this.indentResultJson,
      Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
      SkipValidation = false
    };
    this.memoryStream = new MemoryStream();
    this.writer = new Utf8JsonWriter(this.memoryStream, options );
  }

  public void Dispose()
  {
    // The writer is disposed before the stream it writes into.
    writer.Dispose();
    memoryStream.Dispose();
  }

  public String GetJson()
  {
    // Utf8JsonWriter buffers output, so it must be flushed before the stream holds everything.
    // ToArray returns the whole content regardless of stream position.
    writer.Flush();
    return Encoding.UTF8.GetString(memoryStream.ToArray());
  }

  public void WriteStartArray()
  {
    writer.WriteStartArray();
  }

  public void WriteEndArray()
  {
    writer.WriteEndArray();
  }

  public void WriteArrayItem(JsonElement element)
  {
    // Array items pass true, so scalars inside arrays get extra padding when indentation is on.
    WriteElement(element, true);
  }

  public void WriteStartObject()
  {
    writer.WriteStartObject();
  }

  public void WriteEndObject()
  {
    writer.WriteEndObject();
  }

  public void WritePropertyName(String propertyName)
  {
    writer.WritePropertyName(propertyName);
  }

  public void WriteObjectProperty(JsonProperty property)
  {
    writer.WritePropertyName(property.Name);
    // Property values pass false, so scalars after a property name are written without padding.
    WriteElement(property.Value, false);
  }

  public void WriteRenamedObjectProperty(JsonProperty property, String newName)
  {
    writer.WritePropertyName(newName);
    WriteElement(property.Value, false);
  }
    
  public void WriteElement(JsonElement element, Boolean indentScalarValues)
  {
    switch (element.ValueKind)
    {
      case JsonValueKind.Undefined:
        throw new Exception("Can't write JsonElement with Undefined value kind into json");
      case JsonValueKind.Object:
        WriteObject(element);
        break;
      case JsonValueKind.Array:
        WriteArray(element);
        break;
      // The remaining kinds are scalars. The IsValueElement check still guards against kinds this
      // switch does not list.
      default:
      {
        if (element.IsValueElement())
        {
          WriteValue(element, indentScalarValues);
        }
        else
        {
          throw new Exception("Can't write JsonElement with kind " + element.ValueKind.ToString());
        }
      }
      break;
    }
  }

  private void WriteArray(JsonElement element)
  {
    writer.WriteStartArray();
    foreach (var item in element.EnumerateArray())
    {
      WriteArrayItem(item);
    }
    writer.WriteEndArray();
  }

  private void WriteObject(JsonElement element)
  {
    writer.WriteStartObject();
    foreach (var property in element.EnumerateObject())
    {
      WriteObjectProperty(property);
    }
    writer.WriteEndObject();
  }

  private void WriteValue(JsonElement element, Boolean indentScalarJsonValues)
  {
    // Padding applies only when both the writer is indenting and the caller asked for it.
    if (indentResultJson && indentScalarJsonValues)
    {
      // write raw text with additional indentation
      Int32 spaces = writer.CurrentDepth * 2;
      textBuilder.Clear();
      textBuilder.Append("  "); // additional indentation
      textBuilder.Append(' ', spaces);
      textBuilder.Append(element.GetRawText());
      // True skips validation of this padded raw text.
      writer.WriteRawValue(textBuilder.ToString(), true);
    }
    else
    {
      // False asks the writer to validate the element's raw text.
      writer.WriteRawValue(element.GetRawText(), false);
    }
  }

  public void WriteNewValue(Cell value)
  {
    if (value.IsNothing)
    {
      writer.WriteNullValue();
    }
    else if (value is Cell.Number number)
    {
      var val = number.Item;
      // A number is written as a date only when it looks like an OADate and the writer was created
      // with the flag on. The "s" format gives a yyyy-MM-ddTHH:mm:ss string.
      if (val.IsOADate() && insertOadatesAsDates)
      {
        var dateTimeString = val.OADateToDateTimeNullable().Value.ToString("s");
        writer.WriteStringValue(dateTimeString);
      }
      else
      {
        writer.WriteNumberValue(val);
      }
    }
    else if (value is Cell.Boolean isTrue)
    {
      writer.WriteBooleanValue(isTrue.Item);
    }
    else if (value is Cell.Text text)
    {
      WriteString(text.Item);
    }
    else if (value is Cell.Error error)
    {
      // Error cells are written as strings with an "Error: " prefix, so the output JSON stays
      // valid.
      writer.WriteStringValue("Error: " + error.Item);
    }
    else
    {
      // Any Cell kind not listed above is rejected.
      throw new UnsupportedCellTypeException(value);
    }
  }

  private void WriteString(String s)
  {
    var isWrote = false;
    // Only text that JsonHelper recognizes as a container is tried as JSON. Everything else is
    // written as a plain string.
    if (JsonHelper.isJsonContainer(s))
    {
      try
      {
        // The text is parsed with trimming and the full-consumption check. Any exception here
        // falls back to writing the original text as a string.
        var jsonElement = JsonElementHelpers.ParseJson(s, true);
        WriteElement(jsonElement, false);
        isWrote = true;
      }
      catch (Exception)
      {
      }
    }
    if (!isWrote)
    {
      writer.WriteStringValue(s);
    }
  }
}
