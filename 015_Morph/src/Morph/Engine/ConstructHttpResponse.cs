/*
 * Turns a ConstructHttpResponse action into output fields that describe an HTTP response. The
 * overload taking ConstructHttpResponseAction picks one of four builders by the runtime type of
 * action.Response. Each builder fills a ProtoRecord with named entries such as ResponseCode,
 * BodyContents and headers, and evaluates text settings against the model parameters and the
 * action's first input. The record is then turned into fields through action.NewFields, reversed,
 * and wrapped in an ActionResult with no warnings.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.HttpResponse;
using Morph.CSContracts.ApiServer;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.Contracts.Resources;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.Server.Sdk.ModelExtensions;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace Morph.Engine
{
    public static class ConstructHttpResponse
    {
        /// <summary>
        /// Builds a normal response from the configured headers, then an optional Content-Type, the
        /// body cell and the status code.
        /// </summary>
        internal static ProtoRecord BuildResponse(EvaluationContext context, HttpResponseSuccess action)
        {
            ProtoRecord rec = new ProtoRecord();

            ConstructHttpResponseAction config = action.Action;
            Tuple<Dataset, Field[], int> def = config.Properties;
            Field[] fields = def.Item2;

            HttpHeaderCollection headers = action.Headers;

            ParameterCollection dta = context.Model.Parameters;
            ModelMetaDataset p1 = config.FirstInput;

            // Each configured header value is evaluated as text against the model parameters and
            // first input, and stored under the header's name.
            SeqModule.Iterate<HttpHeader>(FSharpFunc<HttpHeader, Unit>.FromConverter((HttpHeader h) =>
                {
                    string hvalue = h.Value.GetTextValue(dta, p1);
                    rec.Add(h.Header, hvalue);
                    return null;
                }), headers);

            Cell body;
            if (action.HasBody)
            {
                // Content-Type is added only when a body type is chosen. A charset appends the
                // encoding's web name, so Json with UTF-8 gives "application/json; charset=utf-8".
                if (action.UseBodyType)
                {
                    string contentType;
                    switch (action.BodyType)
                    {
                        case HttpResponseBodyType.Html:
                            contentType = @"text/html";
                            break;
                        case HttpResponseBodyType.Json:
                            contentType = @"application/json";
                            break;
                        case HttpResponseBodyType.Plaintext:
                            contentType = @"text/plain";
                            break;
                        default:
                            contentType = Helper.systemfail<string>(@"Unknown case");
                            break;
                    }

                    string extraCt;
                    if (action.CharsetDefinition.UseCharset)
                    {
                        Encoding encoding = action.CharsetDefinition.Charset.ToEncoding(false);
                        extraCt = string.Concat("; charset=", encoding.WebName);
                    }
                    else
                    {
                        extraCt = string.Empty;
                    }
                    rec.Add("Content-Type", string.Concat(contentType, extraCt));
                }

                // The body is the first value of the named column; without a body, the record
                // still carries BodyContents as Nothing.
                body = DatasetModule.GetFirstValue(action.ColumnName, fields);
            }
            else
            {
                body = Cell.Nothing;
            }

            rec.Add("BodyContents", body);

            int responseCode;
            // Only Ok (200) and Created (201) are mapped; any other code goes to
            // Helper.systemfail.
            switch (action.ResponseCode)
            {
                case HttpResponseCode.Ok:
                    responseCode = 200;
                    break;
                case HttpResponseCode.Created:
                    responseCode = 201;
                    break;
                default:
                    responseCode = Helper.systemfail<int>(@"Unknown case");
                    break;
            }

            rec.Add("ResponseCode", Cell.NewNumber(responseCode));

            return rec;
        }

        /// <summary>
        /// Builds a file download response. Its body is the evaluated server file path, not the
        /// file's contents, and it carries a JSON config telling the server to send a file.
        /// </summary>
        internal static ProtoRecord BuildResponse(EvaluationContext context, HttpResponseFileDownload action)
        {
            ConstructHttpResponseAction config = action.Action;
            Tuple<Dataset, Field[], int> def = config.Properties;
            ParameterCollection dta = context.Model.Parameters;
            ModelMetaDataset p1 = config.FirstInput;

            string body = action.ServerFilePath.GetTextValue(dta, p1);

            // An empty or null evaluated path ends evaluation with an exception carrying the
            // DownloadFilePath_Is_Required message.
            if (string.IsNullOrEmpty(body))
            {
                throw new Exception(Messages.DownloadFilePath_Is_Required);
            }

            string browser;
            if (action.WebBrowserOption == HttpResponseFileDownloadWebBrowserOption.UseDefaultBehavior)
            {
                // use browser default behavior (file is downloaded or direct view/play)
                browser = "Attachment";
            }
            else if (action.WebBrowserOption == HttpResponseFileDownloadWebBrowserOption.ShowInWebBrowser)
            {
                // force browser view
                browser = "Inline";
            }
            else
            {
                browser = Helper.systemfail<string>(@"Unknown case");
            }

            string downloadName;
            // Without a custom download name the server path is reused, and Path.GetFileName
            // strips its directories, so "/data/out/report.csv" becomes "report.csv".
            if (action.UseDownloadName)
            {
                downloadName = action.DownloadName.GetTextValue(dta, p1);
            }
            else
            {
                downloadName = action.ServerFilePath.GetTextValue(dta, p1);
            }

            // The file name is used in two forms: a sanitized plain one for filename and an RFC
            // 5987 percent-encoded UTF-8 one for filename*, so non-ASCII names can still be
            // carried.
            string fileName = Path.GetFileName(downloadName);
            string fileNameSanitized = HttpHeaderSanitizer.SanitizeWithoutEncoding(fileName);
            string filenameEncoded = Rfc5987EncodingUtil.Encode5987(fileName);

            string ct;
            if (action.UseContentType)
            {
                ct = action.ContentType;
            }
            else
            {
                // When no content type is given, it is inferred from the file extension using
                // MimeKit's MIME table.
                ct = MimeKit.MimeTypes.GetMimeType(fileName);
            }

            // The content type is sanitized whether it was given explicitly or inferred, because
            // it becomes a header value.
            string contentType = HttpHeaderSanitizer.SanitizeWithoutEncoding(ct);

            ApiServerResponseConfig responseConfig = new ApiServerResponseConfig();
            responseConfig.ResponseBodyIs = ApiServerResponseConfig.ResponseBodyType.File;

            ApiServerResponseConfig.FileDownloadConfiguration downloadOptions = new ApiServerResponseConfig.FileDownloadConfiguration();
            // DeleteAfterDownload is passed through unchanged inside the file download options.
            downloadOptions.DeleteAfterDownload = action.DeleteAfterDownload;

            responseConfig.FileDownloadOptions = downloadOptions;

            // The serialized config travels as text under ServerJsonConfig and marks the response
            // body as a file.
            string jsonConfig = JsonConvert.SerializeObject(responseConfig);

            // per https://greenbytes.de/tech/tc2231/#filenameutf8
            string disposition = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, string, string>>(@"%P(); filename=""%P()""; filename*=UTF-8''%P()", new object[] { browser, fileNameSanitized, filenameEncoded }, null));

            // The disposition reads like Attachment; filename="report.csv";
            // filename*=UTF-8''report.csv, with Inline in place of Attachment when the file should
            // be shown in the browser.
            ProtoRecord rec = new ProtoRecord();
            rec.Add("ServerJsonConfig", Cell.NewText(jsonConfig));
            rec.Add("Content-Disposition", Cell.NewText(disposition));
            rec.Add("Content-Type", Cell.NewText(contentType));
            rec.Add("BodyContents", Cell.NewText(body));
            // Download responses always report status 200.
            rec.Add("ResponseCode", Cell.NewNumber(200));

            return rec;
        }


        /// <summary>
        /// Builds a redirect. The target URL is evaluated as text, the body is always Nothing, and
        /// the status is 302, 303, 307 or 308; any other code goes to Helper.systemfail.
        /// </summary>
        internal static ProtoRecord BuildResponse(EvaluationContext context, HttpResponseRedirect action)
        {
            ProtoRecord rec = new ProtoRecord();

            ConstructHttpResponseAction config = action.Action;
            ParameterCollection dta = context.Model.Parameters;
            ModelMetaDataset p1 = config.FirstInput;

            string redirectUrl = action.RedirectUrl.GetTextValue(dta, p1);
            rec.Add("RedirectUrl", redirectUrl);
            rec.Add("BodyContents", Cell.Nothing);

            int responseCode;
            switch (action.ResponseCode)
            {
                case HttpResponseCode.Found:
                    responseCode = 302;
                    break;
                case HttpResponseCode.SeeOther:
                    responseCode = 303;
                    break;
                case HttpResponseCode.TemporaryRedirect:
                    responseCode = 307;
                    break;
                case HttpResponseCode.PermanentRedirect:
                    responseCode = 308;
                    break;
                default:
                    responseCode = Helper.systemfail<int>(@"Unknown case");
                    break;
            }

            rec.Add("ResponseCode", Cell.NewNumber(responseCode));

            return rec;
        }

        /// <summary>
        /// Builds an error response. ErrorCode and ErrorMessage are present only when
        /// IncludeErrorMessage is set, and no BodyContents entry is added.
        /// </summary>
        internal static ProtoRecord BuildResponse(EvaluationContext context, HttpResponseError action)
        {
            ProtoRecord rec = new ProtoRecord();

            ParameterCollection dta = context.Model.Parameters;
            ModelMetaDataset p1 = action.Action.FirstInput;

            if (action.IncludeErrorMessage)
            {
                string errorCode = action.ErrorCode.GetTextValue(dta, p1);
                rec.Add("ErrorCode", errorCode);

                string errorMessage = action.ErrorMessage.GetTextValue(dta, p1);
                rec.Add("ErrorMessage", errorMessage);
            }

            int responseCode;
            // Only the four error codes shown are mapped, to 400, 401, 403 and 500; anything else
            // goes to Helper.systemfail.
            switch (action.ResponseCode)
            {
                case HttpResponseCode.BadRequest:
                    responseCode = 400;
                    break;
                case HttpResponseCode.Unauthorized:
                    responseCode = 401;
                    break;
                case HttpResponseCode.Forbidden:
                    responseCode = 403;
                    break;
                case HttpResponseCode.InternalServerError:
                    responseCode = 500;
                    break;
                default:
                    responseCode = Helper.systemfail<int>(@"Unknown case");
                    break;
            }

            rec.Add("ResponseCode", Cell.NewNumber(responseCode));

            return rec;
        }

        /// <summary>
        /// Dispatches on the response subclass, trying success, redirect, file download and error
        /// in that order; any other subclass goes to Helper.systemfail.
        /// </summary>
        internal static ActionResult BuildResponse(EvaluationContext context, ConstructHttpResponseAction action)
        {
            HttpResponseBase response = action.Response;
            HttpResponseSuccess s = response as HttpResponseSuccess;
            ProtoRecord proto;

            if (s != null)
            {
                proto = BuildResponse(context, s);
            }
            else
            {
                HttpResponseRedirect r = response as HttpResponseRedirect;
                if (r != null)
                {
                    proto = BuildResponse(context, r);
                }
                else
                {
                    HttpResponseFileDownload dl = response as HttpResponseFileDownload;
                    if (dl != null)
                    {
                        proto = BuildResponse(context, dl);
                    }
                    else
                    {
                        HttpResponseError e = response as HttpResponseError;
                        if (e != null)
                        {
                            proto = BuildResponse(context, e);
                        }
                        else
                        {
                            proto = Helper.systemfail<ProtoRecord>(@"Unknown subclass");
                        }
                    }
                }
            }

            ProtoRecord record = proto;
            // The record's fields are turned into the action's new fields and the array is
            // reversed. The string and warning arrays passed are empty, and the last argument is
            // null.
            return new ActionResult(ArrayModule.Reverse<Field>(action.NewFields(record.ToFields())), new string[] { }, new Warning[] { }, null);
        }
    }
}
