/*
 * Turns a configured web-request action into a WebRequest value by resolving the URL, headers, URL
 * parameters, body and response mode against the module's parameter collection. The two Build
 * overloads share the same URL-resolution steps. The ImportWebApiAction overload fixes the method
 * to GET, sends no body and returns the response as a result without extra columns. The private
 * Fetch helpers each walk a collection of pairs or headers and resolve every entry. They always
 * receive the action's FirstInput as their dataset, not the Build metaDataset argument, which is
 * used only for the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.WebRequests
{
    public static class WebRequestBuilder
    {
        /// <summary>
        /// Both arguments are checked before any property is read, so a null action or project
        /// fails with ArgumentNullException and no partial request is built.
        /// </summary>
        public static WebRequest Build(WebRequestAction webRequestAction, Project project, MetaDataset metaDataset = null)
        {
            if (webRequestAction is null)
            {
                throw new ArgumentNullException(TLDR.AddWebRequestAction_Argument_ValueIsNotDefined);
            }

            if (project is null)
            {
                throw new ArgumentNullException(TLDR.Create_parcont_channel0_001);
            }

            // Every placeholder substitution below, from the URL to the headers, body and response
            // file path, resolves against this one collection taken from the owning module.
            var parameterCollection = webRequestAction.Module.Parameters;

            var url = webRequestAction.Path.GetTextValue(parameterCollection, metaDataset);
            // Only a Text-typed path gets a second substitution pass through InsertInText; other
            // path types are used exactly as GetTextValue returned them.
            if (webRequestAction.Path.Type == TypifiedTextType.Text)
            {
                url = parameterCollection.InsertInText(url);
            }

            // FetchWebRequestBody and FetchResponseMode read the action's own settings, so they
            // need the action itself rather than a resolved value.
            return new WebRequest
            {
                HttpMethod = webRequestAction.Method,
                Path = url,
                Headers = FetchHeaders(webRequestAction.Headers, parameterCollection, webRequestAction.FirstInput),
                UrlParameters = webRequestAction.AddUrlParameters ? FetchUrlParameters(webRequestAction.UrlParameters, parameterCollection, webRequestAction.FirstInput): new UrlParametersDictionary(),
                WebRequestBody = FetchWebRequestBody(webRequestAction, parameterCollection, project),
                ResponseMode = FetchResponseMode(webRequestAction, parameterCollection, project),
            };
        }

        /// <summary>
        /// Import variant: the caller cannot choose the method, body or response mode. Headers and
        /// URL parameters are always resolved, since there is no AddUrlParameters switch here.
        /// </summary>
        public static WebRequest Build(ImportWebApiAction importWebApiAction, Project project, MetaDataset metaDataset = null)
        {
            if (importWebApiAction is null)
            {
                throw new ArgumentNullException(TLDR.AddWebRequestAction_Argument_ValueIsNotDefined);
            }

            if (project is null)
            {
                throw new ArgumentNullException(TLDR.Create_parcont_channel0_001);
            }

            var parameterCollection = importWebApiAction.Module.Parameters;

            var url = importWebApiAction.Path.GetTextValue(parameterCollection, metaDataset);
            if (importWebApiAction.Path.Type == TypifiedTextType.Text)
            {
                url = parameterCollection.InsertInText(url);
            }

            var webRequest = new WebRequest
            {
                HttpMethod = WebRequestMethod.Get,
                Path = url,
                Headers = FetchHeaders(importWebApiAction.Headers, parameterCollection, importWebApiAction.FirstInput),
                UrlParameters = FetchUrlParameters(importWebApiAction.UrlParameters, parameterCollection, importWebApiAction.FirstInput),
                WebRequestBody = new WebRequestBody.Nothing(),
                ResponseMode = new WebResponseModeSet.ReturnAsResult(addRequestColumns: false, addResponseDetailColumns: false),
            };

            // The default header is added only when the configured headers lack that name, so a
            // user-supplied value for it is kept.
            if (!webRequest.Headers.ContainsKey(TLDR.AWSProfileNameOrAccessKeyAndSecretKey0003))
            {
                webRequest.Headers[TLDR.AWSProfileNameOrAccessKeyAndSecretKey0003] = TLDR.Create_parcont_channel0_001;
            }

            return webRequest;
        }

        /// <summary>
        /// Maps the action's ResponseMode enum to the matching WebResponseModeSet case, and throws
        /// NotImplementedException for any value not handled here.
        /// </summary>
        private static WebResponseModeSet FetchResponseMode(WebRequestAction webRequestActionRef, ParameterCollection parameterCollection, Project project)
        {
            switch (webRequestActionRef.ResponseMode)
            {
                case WebResponseMode.Ignore:
                    return new WebResponseModeSet.Ignore();
                case WebResponseMode.ReturnAsResult:
                    return new WebResponseModeSet.ReturnAsResult(webRequestActionRef.AddRequestColumnsToResult, webRequestActionRef.AddResponseColumnsToResult);
                case WebResponseMode.SaveToFile:
                    var fullFileName = webRequestActionRef.ResponseFilePath.GetAbsolutePathValue(project, parameterCollection, webRequestActionRef.FirstInput);
                    // The absolute path is split for the driver. For example, "C:\out\data.json"
                    // gives folder "C:\out" and name "data.json", while "C:\out\" gives an empty
                    // name that is passed on as an option without a value.
                    return new WebResponseModeSet.SaveToFile(Path.GetDirectoryName(fullFileName), Path.GetFileName(fullFileName).SomeIfNotNullOrEmptyString());

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Methods that WebRequestAction.MethodHasBody rejects always get an empty body, whatever
        /// BodyType is set to.
        /// </summary>
        private static WebRequestBody FetchWebRequestBody(WebRequestAction webRequestActionRef, ParameterCollection parameterCollection, Project project)
        {
            if (!WebRequestAction.MethodHasBody(webRequestActionRef.Method))
            {
                return new WebRequestBody.Nothing();
            }

            switch(webRequestActionRef.BodyType)
            {
                case WebRequestBodyType.Text:
                    var text = webRequestActionRef.Text;
                    text = parameterCollection.InsertInText(text);
                    // An unmapped charset does not throw here (TextEncodingToEncoding falls back to ASCII). The
                    // option is None when UseCharset is off.
                    Microsoft.FSharp.Core.FSharpOption<Encoding> textEncoding = webRequestActionRef.TextCharsetDefinition.UseCharset
                        ? TextEncoding.TextEncodingToEncoding(webRequestActionRef.TextCharsetDefinition.Charset.EncodingType, webRequestActionRef.TextCharsetDefinition.Charset.CodePage).SomeIfNotNull()
                        : Microsoft.FSharp.Core.FSharpOption<Encoding>.None;

                    return new WebRequestBody.Text(text, textEncoding);

                case WebRequestBodyType.File:
                    // The charset is resolved before the branch below, because the raw-content and
                    // multipart bodies both carry it.
                    Microsoft.FSharp.Core.FSharpOption<Encoding> fileEncoding = webRequestActionRef.FileCharsetDefinition.UseCharset
                        ? TextEncoding.TextEncodingToEncoding(webRequestActionRef.FileCharsetDefinition.Charset.EncodingType, webRequestActionRef.FileCharsetDefinition.Charset.CodePage).SomeIfNotNull()
                        : Microsoft.FSharp.Core.FSharpOption<Encoding>.None;

                    // When UploadFileAsIs is false, the file's content becomes the raw body.
                    // Otherwise the file is sent as one part of a multipart form.
                    if (!webRequestActionRef.UploadFileAsIs)
                    {
                        var fullFileName2 = webRequestActionRef.FilePath.GetAbsolutePathValue(project, parameterCollection, webRequestActionRef.FirstInput);
                        return new WebRequestBody.FileRawContent(fullFileName2, fileEncoding);
                    }

                    var fieldName = webRequestActionRef.FieldName;
                    // A blank or whitespace-only field name is replaced by a fixed default, so the
                    // multipart part always has a name.
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        fieldName = TLDR.AWSAccessKeyIdOrSecretKey_Invalid_0001;
                    }

                    // Extra form fields are resolved only when UseFileParameters is set; otherwise
                    // the form carries the file alone.
                    var formDataCollection = webRequestActionRef.UseFileParameters ? FetchFileParameters(webRequestActionRef.FileParameters, parameterCollection, webRequestActionRef.FirstInput) : new FormDataCollection();
                    var fullFileName1 = webRequestActionRef.FilePath.GetAbsolutePathValue(project, parameterCollection, webRequestActionRef.FirstInput);
                    return new WebRequestBody.MultipartFileForm(fullFileName1, fieldName, fileEncoding, formDataCollection);

                case WebRequestBodyType.Form:
                    // Form bodies reuse the URL-parameter resolver, so keys and values get the
                    // same date handling as query parameters.
                    return new WebRequestBody.Form(FetchUrlParameters(webRequestActionRef.Form, parameterCollection, webRequestActionRef.FirstInput));

                case WebRequestBodyType.Json:
                    Microsoft.FSharp.Core.FSharpOption<Encoding> jsonEncoding = webRequestActionRef.JsonCharsetDefinition.UseCharset
                        ? TextEncoding.TextEncodingToEncoding(webRequestActionRef.JsonCharsetDefinition.Charset.EncodingType, webRequestActionRef.JsonCharsetDefinition.Charset.CodePage).SomeIfNotNull()
                        : Microsoft.FSharp.Core.FSharpOption<Encoding>.None;

                    // JSON keys are bound as plain cell text, and values are bound as JSON cells.
                    return new WebRequestBody.Json(FetchJsonParameters(webRequestActionRef.Json, parameterCollection, webRequestActionRef.FirstInput), jsonEncoding);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each pair is resolved to text from its first value (index 0). Keys bypass date
        /// conversion, while values render dates as ISO date-time text.
        /// </summary>
        private static UrlParametersDictionary FetchUrlParameters(TypifiedTextPairCollection typifiedTextPairCollection, ParameterCollection parameterCollection, MetaDataset metaDataset)
        {
            var parameters = new UrlParametersDictionary();
            foreach (var item in typifiedTextPairCollection)
            {
                var key = CachedPropertyHelper.ToRawCachedProperty(item.Item1, parameterCollection, null, DateConversion.Bypass, metaDataset).GetTextValue(0);
                var value = CachedPropertyHelper.ToRawCachedProperty(item.Item2, parameterCollection, null, DateConversion.ISODateTime, metaDataset).GetTextValue(0);

                parameters.Add(key, value);
            }

            return parameters;
        }

        /// <summary>
        /// Resolves the pairs the same way as FetchUrlParameters, but collects them as FormDataItem
        /// entries for a multipart upload.
        /// </summary>
        private static FormDataCollection FetchFileParameters(TypifiedTextPairCollection typifiedTextPairCollection, ParameterCollection parameterCollection, MetaDataset metaDataset)
        {
            var parameters = new FormDataCollection();
            foreach (var item in typifiedTextPairCollection)
            {
                var fileParameter = new FormDataItem(
                    CachedPropertyHelper.ToRawCachedProperty(item.Item1, parameterCollection, null, DateConversion.Bypass, metaDataset).GetTextValue(0),
                    CachedPropertyHelper.ToRawCachedProperty(item.Item2, parameterCollection, null, DateConversion.ISODateTime, metaDataset).GetTextValue(0)
                    );
                parameters.Add(fileParameter);
            }

            return parameters;
        }

        /// <summary>
        /// Keys and values go through the JSON cached-property path. Two pairs that resolve to the
        /// same key make Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string, Cell> FetchJsonParameters(TypifiedTextPairCollection typifiedTextPairCollection, ParameterCollection parameterCollection, MetaDataset metaDataset)
        {
            var parameters = new Dictionary<string, Cell>();
            foreach (var item in typifiedTextPairCollection)
            {
                var key = item.Item1;
                var value = item.Item2;

                var cpKey = CachedPropertyHelper.ToJsonCachedProperty(key, parameterCollection, null, DateConversion.Bypass, metaDataset);
                var cpValue = CachedPropertyHelper.ToJsonCachedProperty(value, parameterCollection, null, DateConversion.ISODateTime, metaDataset);
                parameters.Add(CachedPropertyHelper.BindCellContent(cpKey), CachedPropertyHelper.BindJson(cpValue));
            }

            return parameters;
        }

        /// <summary>
        /// Header names are matched case-insensitively and written with the indexer, so a later
        /// duplicate replaces an earlier one; for example "Accept" then "accept" keeps the second
        /// value. Only values are parameter-resolved, and names are used exactly as written.
        /// </summary>
        private static Dictionary<string, string> FetchHeaders(HttpHeaderCollection headers, ParameterCollection parameterCollection, MetaDataset metaDataset)
        {
            var headersDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var httpHeader in headers)
            {
                headersDictionary[httpHeader.Header] = httpHeader.Value.GetTextValue(parameterCollection, metaDataset);
            }

            return headersDictionary;
        }

    }
}
