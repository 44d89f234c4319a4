/*
 * Wraps a parsed Newtonsoft JSON tree and offers ways to build it and query it. The file path
 * checks cancellation and the file, reads the whole text through LineReader and hands it to
 * ReadText. ReadText parses with JsonHelper and turns a parse error into an exception, so a
 * JsonDocument always holds a non-null token. The query methods all read the stored Document: path
 * listings come from JsonTokenPathExtractor, and token lookups by path come from
 * JsonHelper.getJsonTokens.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.DataDrivers.Json.JsonPath;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Json
{
  public class JsonDocument
  {
    public JsonDocument(JToken json)
    {
      if (json == null)
      {
        throw new ArgumentNullException(@"json");
      }
      // The setter is private and this is its only assignment, so Document stays non-null for the
      // object's lifetime.
      Document = json;
    }

    public JToken Document { get; private set; }

    public static JsonDocument ReadFile(String fileName, TextEncoding encoding, CancellationToken cancellationToken)
    {
      return ReadFile(fileName, encoding.ToEncoding(false), cancellationToken);
    }

    public static JsonDocument ReadFile(string fileName, System.Text.Encoding encoding, CancellationToken cancellationToken)
    {
      if (encoding == null)
      {
        throw new ArgumentNullException(@"encoding");
      }
      // Cancellation is checked before the file is touched, so a cancelled call does no I/O.
      cancellationToken.ThrowIfCancellationRequested();
      FileSystemUtil.CheckFile(fileName, true);

      using (var reader = LineReader.OpenFile(fileName, encoding, cancellationToken))
      {
        // The reader is disposed as soon as the full text has been taken, before parsing starts.
        return ReadText(reader.ReadText(0, false));
      }
    }

    public static JsonDocument ReadText(string text)
    {
      if (text == null)
      {
        throw new ArgumentNullException(@"text");
      }

      FSharpResult<JToken, string> parsedJson = JsonHelper.parseJsonDefault(text);
      // The parser returns a result rather than throwing, so the error text is copied into a plain
      // Exception here.
      if (parsedJson.IsError)
      {
        throw new Exception(@"Couldn't parse json document: " + parsedJson.ErrorValue);
      }
      return new JsonDocument(parsedJson.ResultValue);
    }

    public string[] GetJsonPaths(CancellationToken cancellationToken)
    {
      return Array.ConvertAll(JsonTokenPathExtractor.ExtractPaths(Document, cancellationToken), info => info.JsonPath);
    }

    public string[] GetPropertiesListForJsonPath(string jsonPath, CancellationToken cancellationToken)
    {
      if (jsonPath == null)
      {
        throw new ArgumentNullException(@"jsonPath");
      }
      ViewOptions options = new ViewOptions(true, false, true);
      // Each extracted path info is reduced to its path string. Option flags fixed here differ
      // from those used by GetJsonPaths.
      return Array.ConvertAll(JsonTokenPathExtractor.ExtractPaths(Document, jsonPath, options, cancellationToken), info => info.JsonPath);
    }

    public JToken[] GetJsonTokensByPath(string jsonPath)
    {
      if (jsonPath == null)
      {
        throw new ArgumentNullException(@"jsonPath");
      }
      FSharpResult<JToken[], Exception> jtokens = JsonHelper.getJsonTokens(Document, jsonPath, false);
      // The underlying exception is kept as the inner exception, and the path is quoted in the
      // message.
      if (jtokens.IsError)
      {
        throw new Exception(@"Couldn't get an array of tokens from the Json document by the specified path: " +
                              StringUtil.InDoubleQuotes(jsonPath), jtokens.ErrorValue);
      }
      return jtokens.ResultValue;
    }
  }
}
