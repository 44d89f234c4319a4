/*
 * Declares a callback contract so that one piece of work can be run against an email service
 * factory, whatever folder and message id types that factory uses.
 */
using System.Threading.Tasks;
using System.Web;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Network;
using Morph.DataDrivers;
using Morph.DataServices;
using Morph.Engine.Email;
using Morph.FSContracts;
using Morph.Server.Sdk.Helper;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Morph.CSContracts.DataConnectors;
using MailTransport = MailKit.Net.Smtp.SmtpClient;

#pragma warning disable CS1998

internal static class AsyncTasks
{
    internal interface IFolderRunner<T>
    {
        /// <summary>
        /// The type parameters are bound per call, so one runner can serve factories of any folder
        /// and message id types.
        /// </summary>
        System.Threading.Tasks.Task<T> Run<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory);
    }
}
