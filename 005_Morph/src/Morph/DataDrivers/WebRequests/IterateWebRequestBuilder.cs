/*
 * Turns an iterate-web-request action into a lazy sequence of WebRequest objects, one for each row
 * of the action's dataset. The public entry first turns the path, URL parameters, headers, body
 * and response mode into cached properties that do not depend on a row. Its loop then reads each
 * cached property at the current row index to fill in the concrete values. The methods come in two
 * pairs: the BuildBody and BuildResponseMode overloads that take the action build these
 * descriptions once, and the overloads that take a row index turn a description into the values
 * for one row.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Morph.DataDrivers.WebRequests
{
    public static partial class IterateWebRequestBuilder
    {
        /// <summary>
        /// Builds a sequence of web requests, every single web request contains data specified in a IterateWebRequestAction.
        /// </summary>
        /// <remarks>Action properties could contain references to dataset columns, that is why this sequence is lazy. Web requests are built, because variable dataset rows</remarks>
        public static IEnumerable<WebRequest> BuildSequence(IterateWebRequestAction iterateWebRequestAction, Project project)
        {
            // Because this method is an iterator, these null checks run on the first MoveNext, not
            // when BuildSequence is called, so a caller that never enumerates never sees the
            // exception.
            if (iterateWebRequestAction is null)
                throw new ArgumentNullException(nameof(iterateWebRequestAction));

            if (project is null)
                throw new ArgumentNullException(nameof(project));

            // The dataset's Length decides how many requests are yielded; a dataset with zero rows
            // gives an empty sequence.
            var dataset = iterateWebRequestAction.Properties.Item1;
            var parameters = iterateWebRequestAction.Module.Parameters;

            // The path is the only property built with both trailing flags set to true; every
            // other call below passes false.
            var path = CachedPropertyHelper.ToRawCachedProperty(iterateWebRequestAction.Path, parameters, dataset, DateConversion.ISODateTime, iterateWebRequestAction.FirstInput, true, true);

            var urlParameterPairs = new List<Tuple<CachedProperty, CachedProperty>>();
            // With AddUrlParameters off, the pair list stays empty and each request still gets its
            // own empty UrlParametersDictionary.
            if (iterateWebRequestAction.AddUrlParameters)
            {
                foreach (var rawPair in iterateWebRequestAction.UrlParameters)
                {
                    // Keys are built with DateConversion.Bypass and values with
                    // DateConversion.ISODateTime, so only values get the ISO date-time conversion;
                    // form and file-parameter pairs below follow the same split.
                    urlParameterPairs.Add(
                        new Tuple<CachedProperty, CachedProperty>(
                            CachedPropertyHelper.ToRawCachedProperty(rawPair.Item1, parameters, dataset, DateConversion.Bypass, iterateWebRequestAction.FirstInput, false),
                            CachedPropertyHelper.ToRawCachedProperty(rawPair.Item2, parameters, dataset, DateConversion.ISODateTime, iterateWebRequestAction.FirstInput, false)
                       ));
                }
            }

            // Header names stay plain strings; only the values become cached properties that can
            // change per row.
            var headerRawPairs = new List<Tuple<string, CachedProperty>>();
            foreach (var httpHeader in iterateWebRequestAction.Headers)
            {
                headerRawPairs.Add(new Tuple<string, CachedProperty>(
                    httpHeader.Header,
                    CachedPropertyHelper.ToRawCachedProperty(httpHeader.Value, parameters, dataset, DateConversion.ISODateTime, iterateWebRequestAction.FirstInput, false)));
            }

            // The body and response mode are built once, before the loop, so each iteration only
            // reads values at its row index.
            var body = BuildBody(iterateWebRequestAction, parameters, dataset, project);

            var responseMode = BuildResponseMode(iterateWebRequestAction, parameters, dataset, project);

            var projectFilePath = project.FilePath;

            // One request per row, and rowIndex is passed to every GetTextValue call so all parts
            // of a request come from the same row.
            for (int rowIndex = 0; rowIndex < dataset.Length; rowIndex++)
            {
                // The dictionary ignores case and entries are set through the indexer, so headers
                // that differ only in case, such as "Accept" and "accept", collapse into one entry
                // and the later value wins.
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var pair in headerRawPairs)
                    headers[pair.Item1] = pair.Item2.GetTextValue(rowIndex);

                // A new dictionary is built for each row, so no request shares its URL parameters
                // with another.
                var urlParameters = new UrlParametersDictionary();
                foreach (var rawPair in urlParameterPairs)
                    urlParameters.Add(rawPair.Item1.GetTextValue(rowIndex), rawPair.Item2.GetTextValue(rowIndex));

                var webRequest = new WebRequest()
                {
                    Path = path.GetTextValue(rowIndex),
                    HttpMethod = iterateWebRequestAction.Method,
                    ResponseMode = BuildResponseMode(responseMode, rowIndex, projectFilePath),
                    Headers = headers,
                    UrlParameters = urlParameters,
                    WebRequestBody = BuildBody(body, rowIndex)
                };

                // Requests are built only as the consumer pulls them; a caller that takes just the
                // first stops after row 0.
                yield return webRequest;
            }
        }

        /// <summary>
        /// Converts a row-independent body description into the concrete body for one row by
        /// reading each cached property at rowIndex; a description type not listed here throws
        /// NotSupportedException.
        /// </summary>
        private static WebRequestBody BuildBody(WebRequestBodyCachedProperty webRequestBodyCachedProperty, int rowIndex)
        {
            switch (webRequestBodyCachedProperty)
            {
                // The whole body text is the row's value from the referenced column, sent with the
                // optional encoding.
                case WebRequestBodyCachedProperty.Column column:
                    return new WebRequestBody.Text(
                        column.CachedProperty.GetTextValue(rowIndex),
                        column.ContentEncoding
                        );

                case WebRequestBodyCachedProperty.Nothing _:
                    return new WebRequestBody.Nothing();


                // Both the keys and the values of the form fields are evaluated for this row.
                case WebRequestBodyCachedProperty.Form form:
                    UrlParametersDictionary urlParameters = new UrlParametersDictionary();
                    foreach (var rawPair in form.FormData)
                    {
                        var key = rawPair.Item1.GetTextValue(rowIndex);
                        var value = rawPair.Item2.GetTextValue(rowIndex);
                        urlParameters.Add(
                           key,
                           value
                           );
                    }

                    return new WebRequestBody.Form(urlParameters);

                // Keys are read as text, and values go through BindJsonRow to become Cells;
                // Dictionary.Add throws ArgumentException if two keys produce the same text for a
                // row.
                case WebRequestBodyCachedProperty.Json json:
                    var jsonDict = new Dictionary<string, Cell>();
                    foreach (var pair in json.JsonData)
                        jsonDict.Add(pair.Item1.GetTextValue(rowIndex),
                            CachedPropertyHelper.BindJsonRow(pair.Item2, rowIndex));


                    return new WebRequestBody.Json(jsonDict, json.ContentEncoding);

                // Only the file path changes per row; the encoding is fixed for the whole
                // sequence.
                case WebRequestBodyCachedProperty.FileRawContent fileRawContent:
                    return new WebRequestBody.FileRawContent(fileRawContent.FilePath.GetTextValue(rowIndex), fileRawContent.ContentEncoding);


                // The file path and the extra form fields are read for this row, while the file
                // field name and the encoding stay the same for every row.
                case WebRequestBodyCachedProperty.MultipartFileForm multipartFileForm:
                    var content = new FormDataCollection();
                    foreach (var rawPair in multipartFileForm.FormData)
                        content.Add(new FormDataItem(rawPair.Item1.GetTextValue(rowIndex), rawPair.Item2.GetTextValue(rowIndex)));

                    return new WebRequestBody.MultipartFileForm(
                       multipartFileForm.FilePath.GetTextValue(rowIndex),
                       multipartFileForm.FileFormFieldName,
                       multipartFileForm.ContentEncoding,
                       content);

                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Converts a response-mode description into the concrete mode for one row; only SaveToFile
        /// reads row data, from its folder and file-name properties.
        /// </summary>
        private static WebResponseModeSet BuildResponseMode(WebResponseModeSetCachedProperty webResponseModeSetCachedProperty, int rowIndex,
            string projectFilePath)
        {
            switch (webResponseModeSetCachedProperty)
            {
                case WebResponseModeSetCachedProperty.Ignore _:
                    return new WebResponseModeSet.Ignore();

                case WebResponseModeSetCachedProperty.ReturnAsResult returnAsResult:
                    return new WebResponseModeSet.ReturnAsResult(
                        returnAsResult.AddRequestColumns,
                        returnAsResult.AddResponseDetailColumns);

                case WebResponseModeSetCachedProperty.SaveToFile saveToFile:
                    string folderPath = saveToFile.Folder.GetTextValue(rowIndex);

                    // A blank or whitespace folder becomes ".", so GetFullPath, which also gets
                    // the project file path, never receives an empty folder.
                    if (string.IsNullOrWhiteSpace(folderPath))
                        folderPath = ".";

                    folderPath = ContractsUtil.GetFullPath(folderPath, projectFilePath);

                    // With automatic naming, the file name is None and no column is read.
                    if (saveToFile.UseAutomaticFileNameGeneration)
                        return new WebResponseModeSet.SaveToFile(
                            folderPath,
                            Microsoft.FSharp.Core.FSharpOption<string>.None);

                    // SomeIfNotNullOrEmptyString turns a null or empty cell into None rather than
                    // Some of an empty string.
                    var fileName = saveToFile.FileName.Value.GetTextValue(rowIndex);

                    return new WebResponseModeSet.SaveToFile(
                       folderPath,
                       OptionExt.SomeIfNotNullOrEmptyString(fileName));
            }

            // A response-mode description type not matched above ends here.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the row-independent response-mode description from the action's ResponseMode
        /// setting; a mode other than the three listed throws NotImplementedException.
        /// </summary>
        private static WebResponseModeSetCachedProperty BuildResponseMode(IterateWebRequestAction iterateWebRequestAction,
            ParameterCollection parameters, Dataset dataset, Project project)
        {
            switch (iterateWebRequestAction.ResponseMode)
            {
                case WebResponseMode.Ignore:
                    return new WebResponseModeSetCachedProperty.Ignore();

                case WebResponseMode.ReturnAsResult:
                    return new WebResponseModeSetCachedProperty.ReturnAsResult(
                        iterateWebRequestAction.AddRequestColumnsToResult,
                        iterateWebRequestAction.AddResponseColumnsToResult);

                case WebResponseMode.SaveToFile:
                    // The folder is built with ToCachedProperty, from the parameters and the
                    // project, not with the dataset-aware ToRawCachedProperty used elsewhere.
                    var folderPath = CachedPropertyHelper.ToCachedProperty(iterateWebRequestAction.ResponseFolderPath, parameters, project);

                    var fileName = Microsoft.FSharp.Core.FSharpOption<CachedProperty>.None;
                    bool useAutmaticFileNames = false;

                    // Only Automatic and Column are accepted; any other file-name mode throws
                    // before a description is returned.
                    switch (iterateWebRequestAction.ResponseFileNameMode)
                    {
                        case IterateWebResponseFileNameMode.Automatic:
                            useAutmaticFileNames = true;
                            break;
                        case IterateWebResponseFileNameMode.Column:
                            // With Column, fileName is Some and automatic naming stays false,
                            // which is what the per-row SaveToFile relies on.
                            fileName = CachedProperty.BuildColumnRef(dataset, iterateWebRequestAction.ResponseFileColumnName);
                            break;

                        default: throw new NotImplementedException();
                    }

                    return new WebResponseModeSetCachedProperty.SaveToFile(
                        folderPath,
                        fileName,
                        useAutmaticFileNames);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the row-independent body description from the action's BodyType, once per
        /// sequence.
        /// </summary>
        private static WebRequestBodyCachedProperty BuildBody(IterateWebRequestAction iterateWebRequestAction, ParameterCollection parameters, Dataset dataset, Project project)
        {
            // A method without a body gets Nothing whatever BodyType says, so none of the body
            // settings below are read.
            if (!WebRequestAction.MethodHasBody(iterateWebRequestAction.Method))
                return new WebRequestBodyCachedProperty.Nothing();

            switch (iterateWebRequestAction.BodyType)
            {
                case IterateWebRequestBodyType.Column:
                    // The encoding is None when UseCharset is off, and also when
                    // TextEncodingToEncoding returns null, because SomeIfNotNull maps null to
                    // None.
                    var columnCharset = !iterateWebRequestAction.ColumnCharsetDefinition.UseCharset ? Microsoft.FSharp.Core.FSharpOption<Encoding>.None :
                        OptionExt.SomeIfNotNull(TextEncoding.TextEncodingToEncoding(
                           iterateWebRequestAction.ColumnCharsetDefinition.Charset.EncodingType,
                           iterateWebRequestAction.ColumnCharsetDefinition.Charset.CodePage));

                    return new WebRequestBodyCachedProperty.Column(
                        CachedProperty.BuildColumnRef(dataset, iterateWebRequestAction.ColumnName),
                        columnCharset
                        );

                case IterateWebRequestBodyType.File:
                    var fileCharset = !iterateWebRequestAction.FileCharsetDefinition.UseCharset ? Microsoft.FSharp.Core.FSharpOption<Encoding>.None :
                        OptionExt.SomeIfNotNull(TextEncoding.TextEncodingToEncoding(
                           iterateWebRequestAction.FileCharsetDefinition.Charset.EncodingType,
                           iterateWebRequestAction.FileCharsetDefinition.Charset.CodePage));

                    // With UploadFileAsIs false, the body is the file's raw content; with it true,
                    // the file is sent as a multipart form.
                    if (!iterateWebRequestAction.UploadFileAsIs)
                        return new WebRequestBodyCachedProperty.FileRawContent(
                            CachedProperty.BuildColumnRef(dataset, iterateWebRequestAction.FileColumnName),
                            fileCharset);

                    else
                    {

                        var fileFieldName = iterateWebRequestAction.FieldName;
                        // A blank or whitespace field name falls back to "file".
                        if (string.IsNullOrWhiteSpace(fileFieldName))
                            fileFieldName = "file";

                        // With UseFileParameters off, the list is empty and the multipart body
                        // carries no extra form fields.
                        var fileParameters = iterateWebRequestAction.UseFileParameters ?
                            iterateWebRequestAction.FileParameters.Select(i =>
                            new Tuple<CachedProperty, CachedProperty>(
                                CachedPropertyHelper.ToRawCachedProperty(i.Item1, parameters, dataset, DateConversion.Bypass, iterateWebRequestAction.FirstInput, false),
                                CachedPropertyHelper.ToRawCachedProperty(i.Item2, parameters, dataset, DateConversion.ISODateTime, iterateWebRequestAction.FirstInput, false)
                            )).ToList()
                            : new List<Tuple<CachedProperty, CachedProperty>>();

                        return new WebRequestBodyCachedProperty.MultipartFileForm(
                            CachedProperty.BuildColumnRef(dataset, iterateWebRequestAction.FileColumnName),
                            fileFieldName,
                            fileCharset,
                            fileParameters
                            );
                    }

                case IterateWebRequestBodyType.Form:
                    var urlPairs = iterateWebRequestAction.Form.Select(i =>
                            new Tuple<CachedProperty, CachedProperty>(
                                CachedPropertyHelper.ToRawCachedProperty(i.Item1, parameters, dataset, DateConversion.Bypass, iterateWebRequestAction.FirstInput, false),
                                CachedPropertyHelper.ToRawCachedProperty(i.Item2, parameters, dataset, DateConversion.ISODateTime, iterateWebRequestAction.FirstInput, false)
                            )).ToList();

                    return new WebRequestBodyCachedProperty.Form(urlPairs);

                case IterateWebRequestBodyType.Json:

                    // JSON keys and values use ToJsonCachedProperty instead of
                    // ToRawCachedProperty; the values are later bound to Cells per row.
                    var jsonTuples = iterateWebRequestAction.Json.Select(i =>
                           new Tuple<CachedProperty, CachedProperty>(
                               CachedPropertyHelper.ToJsonCachedProperty(i.Item1, parameters, dataset, DateConversion.Bypass, iterateWebRequestAction.FirstInput, false),
                               CachedPropertyHelper.ToJsonCachedProperty(i.Item2, parameters, dataset, DateConversion.ISODateTime, iterateWebRequestAction.FirstInput, false)
                           )).ToList();

                    var jsonCharset = !iterateWebRequestAction.JsonCharsetDefinition.UseCharset ? Microsoft.FSharp.Core.FSharpOption<Encoding>.None :
                        OptionExt.SomeIfNotNull(TextEncoding.TextEncodingToEncoding(
                           iterateWebRequestAction.JsonCharsetDefinition.Charset.EncodingType,
                           iterateWebRequestAction.JsonCharsetDefinition.Charset.CodePage));

                    return new WebRequestBodyCachedProperty.Json(jsonTuples, jsonCharset);
            }

            // A BodyType outside the four handled cases ends here.
            throw new NotImplementedException();
        }
    }
}
