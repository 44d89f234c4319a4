using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Ply;

namespace Morph.Engine.Email.Gmail
{
    internal static class GmailFetcher
    {
        /// <summary>
        /// Maps a Gmail driver message into a FetchedMessage wrapped in an already-completed Ply.
        /// If the message is null, the result is None. Each field becomes its own option: reference
        /// fields go through OfObj and are None when null, and Received and Size go through
        /// OfNullable, so a missing value is None rather than a default.
        /// </summary>
        internal static Ply<FSharpOption<FetchedMessage>> Convert(GmFetchedMessage message)
        {
            // A null FSharpOption is how F# represents None, so leaving this unassigned yields
            // None.
            FSharpOption<FetchedMessage> returned = null;

            if (!ReferenceEquals(message, null))
            {
                returned = FSharpOption<FetchedMessage>.Some
                (
                    new FetchedMessage
                    (
                        OptionModule.OfObj(message.From),
                        OptionModule.OfObj(message.Recipient),
                        OptionModule.OfObj(message.OtherRecipients),
                        OptionModule.OfNullable(message.Received),
                        OptionModule.OfObj(message.Subject),
                        OptionModule.OfObj(message.TextBody),
                        OptionModule.OfObj(message.HtmlBody),
                        OptionModule.OfObj(message.MessageId),
                        OptionModule.OfNullable(message.Size)
                    )
                );
            }

            return new Ply<FSharpOption<FetchedMessage>>(returned);
        }

        /// <summary>
        /// Works like the single-message overload, but the attachment array is passed through
        /// unchanged next to the message. Only a null message gives None; a null attachment array
        /// is kept as it is inside Some.
        /// </summary>
        internal static Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Convert((GmFetchedMessage, string[]) messageAndAttachments)
        {
            (var message, var attachments) = messageAndAttachments;

            FSharpOption<Tuple<FetchedMessage, string[]>> returned = null;

            if (!ReferenceEquals(message, null))
            {
                returned = FSharpOption<Tuple<FetchedMessage, string[]>>.Some
                (
                    Tuple.Create
                    (
                        new FetchedMessage
                        (
                            OptionModule.OfObj(message.From),
                            OptionModule.OfObj(message.Recipient),
                            OptionModule.OfObj(message.OtherRecipients),
                            OptionModule.OfNullable(message.Received),
                            OptionModule.OfObj(message.Subject),
                            OptionModule.OfObj(message.TextBody),
                            OptionModule.OfObj(message.HtmlBody),
                            OptionModule.OfObj(message.MessageId),
                            OptionModule.OfNullable(message.Size)
                        ),
                        attachments
                    )
                );
            }

            return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(returned);
        }

        /// <summary>
        /// Fetches Gmail messages through a single GmailDriver that is shared by every interface
        /// call on this instance.
        /// </summary>
        [Serializable()]
        internal sealed class EmailFetcher : IEmailFetcher<GmailMessageIdentity>
        {
            internal GmailDriver driver;

            internal EmailFetcher(GmailDriver driver)
            {
                this.driver = driver;
            }

            /// <summary>
            /// Only the data connector is used, to build the driver; options and token are not read
            /// here.
            /// </summary>
            internal static EmailFetcher New(GmailDataConnector dataConnector, FetchEmailOptions options, CancellationToken token)
            {
                var driver = new GmailDriver(dataConnector);

                return new EmailFetcher(driver);
            }

            Task<GmailMessageIdentity[]> IEmailFetcher<GmailMessageIdentity>.
            FetchMessageIdentitiesAsync(FetchEmailOptions options, CancellationToken token)
            {
                // DefaultArg turns each optional string into null when it is None, so the driver
                // receives plain nullable strings. The driver's task is returned as is, without
                // awaiting it.
                return
                    driver.ListMessages
                    (
                        Operators.DefaultArg(options.TestAccountPrefix, (string)null),
                        options.MaximumEmailsToFetch,
                        options.EarliestDateTimeOnTheServer,
                        options.WhichEmailsToFetch,
                        options.SkipEmailsBeforeTheseIds,
                        Operators.DefaultArg(options.QueryKeywords, (string)null),
                        Operators.DefaultArg(options.SearchText, (string)null),
                        token
                    );
            }

            async Task<FSharpOption<FetchedMessage>> IEmailFetcher<GmailMessageIdentity>.
            FetchMessageAsync(GmailMessageIdentity summary, CancellationToken token)
            {
                var response = await driver.GetMessageAsync(summary, token);

                // Runs the synchronous Convert inside Ply and awaits its task. A null response
                // from the driver therefore comes back as None.
                return await TplPrimitives.runAsTask(FuncConvert.FromFunc((Microsoft.FSharp.Core.Unit _) => Convert(response)));
            }

            async Task<FSharpOption<Tuple<FetchedMessage, string[]>>> IEmailFetcher<GmailMessageIdentity>.
            FetchMessageAndStoreAttachmentsAsync(GmailMessageIdentity summary, string destinationFolder, bool fetchImages, CancellationToken token)
            {
                var response = await driver.GetMessageAndStoreAttachmentsAsync(summary, destinationFolder, fetchImages, token);

                // Like FetchMessageAsync, the tuple from the driver is converted, and the
                // attachment names returned by the driver travel alongside the message.
                return await TplPrimitives.runAsTask(FuncConvert.FromFunc((Microsoft.FSharp.Core.Unit _) => Convert(response)));
            }

            /// <summary>
            /// Runs the post-fetch action chosen in options over the given summaries. The returned
            /// task covers the driver calls, not just the Ply wrapper.
            /// </summary>
            Task IEmailFetcher<GmailMessageIdentity>.
            AfterFetchAsync(GmailMessageIdentity[] summaries, FetchEmailOptions options, CancellationToken token)
            {
                // after_fetch overwrites this captured variable. For DoNothing it stays completed,
                // so the caller gets a finished task.
                Task started = Task.CompletedTask;

                Ply<Microsoft.FSharp.Core.Unit>
                after_fetch(Microsoft.FSharp.Core.Unit _)
                {
                    switch (options.AfterFetchEmailOption)
                    {
                        // DoNothing does not check summaries, so null is accepted in this branch.
                        case AfterFetchEmailOption.DoNothing: return TplPrimitives.zero;
                        case AfterFetchEmailOption.MarkEmailsAsRead:
                            {
                                if (ReferenceEquals(summaries, null)) { throw new ArgumentNullException(nameof(summaries)); }

                                // One read-marking call is started per summary, in array order,
                                // and all of them run concurrently. An empty array gives a WhenAll
                                // that is already complete.
                                var marks = new Task<GmMessage>[summaries.Length];

                                for (int i = 0; i < marks.Length; i++)
                                {
                                    marks[i] = driver.MarkMessageAsRead(summaries[i], token);
                                }

                                // WhenAll finishes when every mark finishes and faults if any of
                                // them fails.
                                started = Task.WhenAll(marks);

                                return TplPrimitives.zero;
                            }
                        case AfterFetchEmailOption.DeleteEmailsAfterFetch:
                            {
                                if (ReferenceEquals(summaries, null)) { throw new ArgumentNullException(nameof(summaries)); }

                                // Same pattern as marking: one delete call per summary, all
                                // started before any is awaited.
                                var deletes = new Task[summaries.Length];

                                for (int i = 0; i < deletes.Length; i++)
                                {
                                    deletes[i] = driver.DeleteMessageAsync(summaries[i], token);
                                }

                                started = Task.WhenAll(deletes);

                                return TplPrimitives.zero;
                            }
                        // Any AfterFetchEmailOption value without a case here ends in this
                        // exception.
                        default: throw new ArgumentOutOfRangeException();
                    }
                }

                // The Ply work is started here; when it has already finished synchronously, the
                // task for the started driver calls is returned instead of wrapping the result with AsTask.
                var pending = TplPrimitives.run(FuncConvert.FromFunc<Microsoft.FSharp.Core.Unit, Ply<Microsoft.FSharp.Core.Unit>>(after_fetch));

                // after_fetch only starts the driver calls and returns zero synchronously, so
                // pending is normally already complete. Returning started lets the caller wait on
                // the real mark or delete work.
                if (pending.IsCompletedSuccessfully)
                {
                    return started;
                }

                return pending.AsTask();
            }

            /// <summary>
            /// Nothing is released here, and the driver field is left as it is.
            /// </summary>
            void IDisposable.Dispose()
            {
            }
        }
    }
}
