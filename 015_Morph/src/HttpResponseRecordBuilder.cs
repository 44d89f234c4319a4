/*
 * Converts a ConstructHttpResponseAction's response description into a ProtoRecord of response
 * items, then into the action's output fields. BuildResponseResult picks one of four builders by
 * response subtype: success, redirect, file download or error. Each builder adds header-like
 * entries and a numeric status code, and all but the error builder also add a body entry. Text
 * settings are resolved with GetTextValue against the project parameters and the action's first
 * input. Enum values not covered by a switch go to Helper.systemfail.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ApiServer;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Newtonsoft.Json;

internal static class HttpResponseRecordBuilder
{
    /// <summary>
    /// Configured headers are evaluated and added first. A Content-Type is added only when
    /// UseBodyType is set. The body is the first value of ColumnName in the second element of the
    /// action's Properties. Without a body, the body entry is an empty cell.
    /// </summary>
    internal static ProtoRecord BuildSuccessRecord(EvaluationContext ec, 
          HttpResponse.HttpResponseSuccess hsr)
    {
        var pr = new ProtoRecord();
        var ahrtc = hsr.Action;
        var props = ahrtc.Properties;
        var inputParams = ahrtc.FirstInput;
        var inputds = props.Item2;

        foreach (var hv in hsr.Headers)
        {
            pr.Add(hv.Header,
                hv.Value.GetTextValue(ec.Project.Parameters, inputParams, false));
        }
        Cell body;
        if (hsr.HasBody)
        {
            if (hsr.UseBodyType)
            {
                var type = hsr.BodyType switch
                {
                    HttpResponseBodyType.HTML => "text/html",
                    HttpResponseBodyType.JSON => "application/json",
                    HttpResponseBodyType.PlainText => "text/plain",
                    _ => Helper.systemfail<string>("new enum constant")
                };
                // The charset suffix is appended only when UseCharset is set. For example, JSON
                // with a charset whose encoding WebName is "utf-8" gives
                // "application/json;charset=utf-8". Without a charset it is just
                // "application/json".
                var encoding = hsr.CharsetDefinition.UseCharset
                    ? ";charset=" + hsr.CharsetDefinition.Charset.ToEncoding(false).WebName
                    : string.Empty;
                pr.Add(RunSessionInputValueItem.CONTENT_TYPE, type + encoding);
            }
            body = DatasetModule.GetFirstValue(hsr.ColumnName, inputds);
        }
        else
        {
            body = Cell.Nothing;
        }

        pr.Add(ApiServerResponse.RESPONSE_BODY, body);
        // Only OK (200) and Created (201) are valid success codes here. Any other value reaches
        // systemfail.
        var responseCode = hsr.ResponseCode switch
        {
            HttpResponseCode.OK => Cell.NewNumber(200),
            HttpResponseCode.Created => Cell.NewNumber(201),
            _ => Helper.systemfail<Cell>("new enum constant")
        };
        pr.Add(ApiServerResponse.RESPONSE_CODE, responseCode);
        return pr;
    }

    /// <summary>
    /// The server file path must resolve to non-empty text, or the method throws. The download
    /// name, or the server path when none is set, is cut to its last path segment. If no content
    /// type is configured, it is guessed from that name's extension with MimeMapping. The record's
    /// body is the server file path, with status 200.
    /// </summary>
    internal static ProtoRecord BuildFileDownloadRecord(EvaluationContext ec, HttpResponse.HttpResponseFileDownload hfd)
    {
        var ar = hfd.Action;
        var props = ar.Properties;
        var serverFilePath =
            hfd.ServerFilePath.GetTextValue(ec.Project.Parameters, ar.FirstInput);
        if (string.IsNullOrEmpty(serverFilePath))
        {
            throw new Exception("NO SERVER FILE PATH GIVEN");
        }
        var a = hfd.WebBrowserOption switch
        {
            HttpResponseFileDownloadWebBrowserOption.OPEN => "inline",
            HttpResponseFileDownloadWebBrowserOption.SAVE => "attachment",
            _ => Helper.systemfail<string>("SERVER SIDE BUGBUG")
        };
        var dispositionType = a;
        var name = hfd.UseDownloadName
            ? hfd.DownloadName.GetTextValue(ec.Project.Parameters, ar.FirstInput)
            : hfd.ServerFilePath.GetTextValue(ec.Project.Parameters, ar.FirstInput);
        var filename = System.IO.Path.GetFileName(name);
        var unsafeFilename = HttpHeaderSanitizer.SanitizeWithoutEncoding(filename);
        var safeFilename = Rfc5987EncodingUtil.Encode5987(filename);
        
        var contentType = hfd.UseContentType ? hfd.ContentType : System.Web.MimeMapping.GetMimeMapping(filename);
        var unsafeContentType = HttpHeaderSanitizer.SanitizeWithoutEncoding(contentType);

        // The file-download body type and the delete-after-download flag are serialized to JSON
        // text. They travel in the RESPONSE_CONFIG item.
        var responseConfig = new ApiServerResponseConfig
        {
            ResponseBodyIs = ApiServerResponseConfig.ResponseBodyType.FILE_DOWNLOAD,
            FileDownloadOptions = new ApiServerResponseConfig.FileDownloadConfiguration
            {
                DeleteAfterDownload = hfd.DeleteAfterDownload
            }
        };
        var rcjs = JsonConvert.SerializeObject(responseConfig);

        // The filename is given twice: once as quoted sanitized text and once in RFC 5987 encoded
        // form. For example, SAVE with "report.pdf", where neither step changes the name, gives:
        // attachment; filename="report.pdf"; filename*=UTF-8''report.pdf.
        var contentDispositionHeaderContent =
            $"{dispositionType}; filename=\"{unsafeFilename}\"; filename*=UTF-8''{safeFilename}";
        var pr = new ProtoRecord();
        pr.Add(RunSessionInputValueItem.RESPONSE_CONFIG, Cell.NewText(rcjs));
        pr.Add(RunSessionInputValueItem.CONTENT_DISPOSITION, Cell.NewText(contentDispositionHeaderContent));
        pr.Add(RunSessionInputValueItem.CONTENT_TYPE, Cell.NewText(unsafeContentType));
        pr.Add(ApiServerResponse.RESPONSE_BODY, Cell.NewText(serverFilePath));
        pr.Add(ApiServerResponse.RESPONSE_CODE, Cell.NewNumber(200));
        return pr;
    }

    /// <summary>
    /// Writes the resolved URL as LOCATION and sets an empty body. Only the four redirect codes
    /// 302, 303, 307 and 308 are accepted.
    /// </summary>
    internal static ProtoRecord BuildRedirectRecord(EvaluationContext ec, 
        HttpResponse.HttpResponseRedirect hrr)
    {
        var pr = new ProtoRecord();
        var rar = hrr.Action;
        var redirectUrl =
            hrr.RedirectUrl.GetTextValue(ec.Project.Parameters, rar.FirstInput);
        pr.Add(RunSessionInputValueItem.LOCATION, redirectUrl);
        pr.Add(ApiServerResponse.RESPONSE_BODY, Cell.Nothing);
        var responseCode = hrr.ResponseCode switch
        {
            HttpResponseCode.Found => Cell.NewNumber(302),
            HttpResponseCode.See_Other => Cell.NewNumber(303),
            HttpResponseCode.Temporary_Redirect => Cell.NewNumber(307),
            HttpResponseCode.Permanent_Redirect => Cell.NewNumber(308),
            _ => Helper.systemfail<Cell>("new enum constant")
        };
        pr.Add(ApiServerResponse.RESPONSE_CODE, responseCode);
        return pr;
    }

    /// <summary>
    /// The error code and message are resolved and added only when IncludeErrorMessage is set. No
    /// RESPONSE_BODY entry is written here, unlike in the other builders.
    /// </summary>
    internal static ProtoRecord BuildErrorRecord(EvaluationContext ec, 
        HttpResponse.HttpResponseError her)
    {
        var pr = new ProtoRecord();
        var pc = ec.Project.Parameters;
        var inputds = her.Action.FirstInput;
        if (her.IncludeErrorMessage)
        {
            var errorCode =
                her.ErrorCode.GetTextValue(pc, inputds);
            pr.Add(RunSessionInputValueItem.ERROR_CODE, errorCode);
            var errorMsg =
                her.ErrorMessage.GetTextValue(pc, inputds);
            pr.Add(RunSessionInputValueItem.ERROR_MESSAGE, errorMsg);
        }
        
        var responseCode = her.ResponseCode switch
        {
            HttpResponseCode.Bad_Request => Cell.NewNumber(400),
            HttpResponseCode.Unauthorized => Cell.NewNumber(401),
            HttpResponseCode.Forbidden => Cell.NewNumber(403),
            HttpResponseCode.Internal_Server_Error => Cell.NewNumber(500),
            _ => Helper.systemfail<Cell>("new enum constant")
        };
        pr.Add(ApiServerResponse.RESPONSE_CODE, responseCode);
        return pr;
    }

    /// <summary>
    /// Each subtype of HttpResponse goes to its own builder. Any unmatched subtype goes to
    /// systemfail, so theResult is always assigned before use.
    /// </summary>
    internal static ActionResult BuildResponseResult(EvaluationContext ec, ConstructHttpResponseAction ahrtc)
    {
        var hr = ahrtc.Response;
        ProtoRecord theResult;
        switch (hr)
        {
            case HttpResponse.HttpResponseSuccess hs:
                theResult = BuildSuccessRecord(ec, hs);
                break;
            case HttpResponse.HttpResponseRedirect hr2:
                theResult = BuildRedirectRecord(ec, hr2);
                break;
            case HttpResponse.HttpResponseFileDownload hf:
                theResult = BuildFileDownloadRecord(ec, hf);
                break;
            case HttpResponse.HttpResponseError he:
                theResult = BuildErrorRecord(ec, he);
                break;
            default:
                theResult = Helper.systemfail<ProtoRecord>("missing case");
                break;
        }
        var fnew = theResult.ToFields();
        var outFields = ahrtc.NewFields(fnew);
        // The fields from NewFields are returned in reverse order. Code reading them by position
        // must allow for this.
        var rFields = Microsoft.FSharp.Collections.ArrayModule.Reverse(outFields);
        return new ActionResult(rFields, Array.Empty<string>(), Array.Empty<Warning>(), null);
    }
}
