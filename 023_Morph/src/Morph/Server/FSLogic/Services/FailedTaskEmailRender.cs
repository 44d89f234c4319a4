/*
 * Builds the email for a failed task. The subject names the space and project. The HTML body holds
 * a summary sentence, a table with one row per error, and links to the journal entry and the task
 * edit page. Per-error text comes from EmailMessage and ErrorLocation and is HTML-encoded before
 * it goes into the table. Links come from buildServerUrl, which gives no URL when the server host
 * is unset, and a fallback text is written in that case.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.EmailModels;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public partial class FailedTaskEmailRender : IEmailRenderer<NotifyFailureViaEmailModel>
    {
        public Email Render(NotifyFailureViaEmailModel request)
        {
            var it = this;

            var subject = $"[{request.spaceLabel}] Task \"{request.projectLabel}\" failed";

            var maybe = request.scheduleBase;

            string sb;

            // With no schedule the text is empty. Otherwise it carries spaces on both sides so it
            // fits between the quoted project label and "in space".
            if (maybe is NoSchedule noSchedule)
            {


                sb = "";
            }
            else
            {
                var _1 = maybe;


                sb = $" scheduled to run '{_1.Description}' ";
            }

            var schedules = sb;

            var sb1 = new StringBuilder();

            var builder_ = sb1;


            Func<string, Unit> AddToBuilderUnit = (str) =>
            {
                builder_.Append(str);

                return null;
            };



            // The noun follows the count: a count of 1 gives "1 error" and a count of 3 gives "3
            // errors".
            var msg1 = $"Task for \"{request.projectLabel}\"{schedules}in space \"{request.spaceLabel}\" has failed on {request.timestamp.ToLongDateString()} at {request.timestamp.ToShortTimeString()} with the following {request.errorItems.Length} {(request.errorItems.Length > 1 ? "errors" : "error")}:";


            // The doubled braces in these interpolated strings produce the literal placeholders
            // {0} and {1}, which string.Format fills below.
            var errorTemplate = $"<tr>" +
                                    $"<td>{{0}}</td>" +
                                    $"<td>{{1}}</td>" +
                                $"</tr>";

            // Both cells are encoded here, so callers pass raw text.
            string Render(string msg, string errorLocation) =>
                string.Format(errorTemplate, WebUtility.HtmlEncode(msg), WebUtility.HtmlEncode(errorLocation));



            builder_.Append(@"<!doctype html>
            <html>

            
            <head>
                <style type=""text/css"">
                body {
                    font-family: open sans,helvetica neue,helvetica,arial,sans-serif;
                }
                th.row {
                width: 50%;
                }
                </style>
            </head>
            <body>");


            builder_.Append($"<p>{WebUtility.HtmlEncode(msg1)}</p>");


            builder_.Append("<p>");

            builder_.Append("<table>");


            builder_.Append(@"<thead>
                    <tr>
                        <th class=""row"">Error description</th>
                        <th class=""row"">Error location</th>
                    </tr>
                </thead>
");

            builder_.Append("<tbody>");


            //This is where we iterate over all  errors
            var errors = request.errorItems;
            foreach (var error1 in errors)
            {

                var message = it.EmailMessage(error1);

                var what = Render(message, it.ErrorLocation(error1));

                builder_.Append(what);
            }



            builder_.Append("</tbody>");
            builder_.Append("</table>");

            builder_.Append("</p>");


            builder_.Append("<p><span>");

            AddToBuilderUnit("Journal Entry:");

            // Only the journal link is guarded. A failure writes "Error!" and the encoded
            // exception message in place of the link.
            try
            {
                var printResult = it.buildServerUrl(request.httpsEnabled, request.serverNameSetting, $"journal/details/{request.journalId}");

                // An F# None option arrives as null, so this check must come before reading Value.
                if (printResult != null)
                {


                    var uri = printResult.Value;


                    var link = uri.ToString();

                    var encodedLink = WebUtility.HtmlEncode(link);

                    AddToBuilderUnit($"<a href='{encodedLink}'>{encodedLink}</a>");
                }
                else
                    AddToBuilderUnit("Not Set. Configure Server Host and Server Port");
            }
            catch (Exception ex)
            {

                AddToBuilderUnit("Error!");

                AddToBuilderUnit(WebUtility.HtmlEncode(ex.Message));
            }




            builder_.Append("</span></p>");


            builder_.Append("<p><span>");

            AddToBuilderUnit("Task url:");

            // The space label is escaped as data, so spaces or slashes in it stay inside a single
            // path segment. Unlike the journal link, this call has no guard.
            var taskLink1 = it.buildServerUrl(request.httpsEnabled, request.serverNameSetting, $"space/{Uri.EscapeDataString(request.spaceLabel)}/tasks/edit/{request.taskGuid.ToString()}");


            if (taskLink1 != null)
            {


                var uri = taskLink1.Value;


                var link = uri.ToString();

                var encodedLink = WebUtility.HtmlEncode(link);

                AddToBuilderUnit($"<a href='{encodedLink}'>{encodedLink}</a>");
            }
            else
                AddToBuilderUnit("");


            builder_.Append("</span></p>");

            builder_.Append(@"</body>
            </html>
");


            var _2 = new Email();

            _2.Subject = subject;

            _2.Body = sb1.ToString();


            var template1 = _2;

            return template1;
        }

        /// <summary>
        /// Returns None when no host is configured. Otherwise it combines scheme, host, port and
        /// path into an absolute Uri.
        /// </summary>
        internal FSharpOption<Uri> buildServerUrl(bool useHttps, ServerNameSetting serverNameSetting, string pathSegment)
        {
            var host = serverNameSetting.Host;

            if (host == null)
                return null;

            var builder = new UriBuilder();

            builder.Scheme = useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;

            builder.Host = host.Value;

            var port = serverNameSetting.Port;

            // An unset port falls back to the default for the scheme: 443 with HTTPS, 80 without.
            builder.Port = port != null ? port.Value : (useHttps ? 443 : 80);

            builder.Path = pathSegment;

            return FSharpOption<Uri>.Some(builder.Uri);
        }
    }
}
