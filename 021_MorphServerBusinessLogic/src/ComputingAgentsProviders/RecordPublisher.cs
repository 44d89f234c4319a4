/*
 * Publishes a run session's result when the output is configured as a record. A successful table
 * result must have exactly one row, and that row becomes a dictionary from column name to value,
 * which is reported as the session's final state through the context's reporter. Text in the
 * configured streamed column that exceeds the size threshold is not placed in the record. The
 * record carries the column's mailbox token instead, and the text is encoded and uploaded through
 * the publishing service in a background task limited to five minutes. Upload failures are
 * reported as events on the provider pipe rather than failing the record, and any state other than
 * a table success is handed to RunSessionAgentMapper.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
    using Morph.Server.FSLogic.Models;
    using Microsoft.FSharp.Collections;
    using Morph.Engine.RunSession;
    using Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model;
    using System;
    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Text;
    using Morph.FSContracts;
    using Morph.CSContracts;

    public class RecordPublisher : IRunSessionResultPublisher
    {
        /// <summary>
        /// Holds one streamed column's text, its streaming config and the encoding chosen for it,
        /// and is passed to the background upload lambda as its StartNew state object; the
        /// constructor rejects null for each of the three.
        /// </summary>
        private class PushTableColumnObject
        {
            public string Str { get; }

            public StreamedResponseColumn StreamedResponseColumn { get; }

            public Encoding Encoding { get; }

            public PushTableColumnObject(
                string str,
                StreamedResponseColumn streamedResponseColumn,
                Encoding encoding)
            {
                this.Str = str ?? throw new ArgumentNullException(nameof(str));
                this.StreamedResponseColumn = streamedResponseColumn ?? throw new ArgumentNullException(nameof(streamedResponseColumn));
                this.Encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
            }
        }

        private readonly IRunSessionResultPublishingService _runSessionResultPublishingService;

        private readonly IProgress<RunSessionProviderEvent> _runSessionProviderPipe;

        /// <summary>
        /// Compared against string Length, so it counts characters, not encoded bytes: text of
        /// exactly 32000 characters stays inline, while 32001 characters is streamed if it is the
        /// streamed column and rejected otherwise.
        /// </summary>
        private readonly int StreamingThreshold = 32000;

        public RecordPublisher(
            IRunSessionResultPublishingService runSessionResultPublishingService,
            IProgress<RunSessionProviderEvent> runSessionProviderPipe
            )
        {
            _runSessionResultPublishingService = runSessionResultPublishingService;
            _runSessionProviderPipe = runSessionProviderPipe;
        }

        /// <summary>
        /// Reports a final state through runSessionContext.RunSessionReporter on every path that
        /// does not throw; a null dataset, a row count other than one, or an error cell throws
        /// instead.
        /// </summary>
        public async Task PushAsync(
            RunSessionResultOutput output,
            RunSessionState runSessionState,
            RunSessionContext runSessionContext)
        {
            // The cast throws InvalidCastException for any output that is not a Record;
            // RunSessionResultPublisherFactory hands this publisher only Record outputs.
            var rO = (RunSessionResultOutput.Record)output;
            if (runSessionState is RunSessionState.Success success
                && success.Item is RunSessionSuccessResult.TableResult tableSuccess
            )
            {
                // The null-conditional chain catches a null at any level between the success item
                // and the dataset, turning it into one generic exception.
                if (tableSuccess?.Item?.Table?.Output?.Dataset == null)
                {
                    throw new Exception("Result dataset is null. Please contact support.");
                }

                // A dataset with no columns reports success with a Nothing payload and returns
                // before the row-count checks in BuildRecordItemsAsync run.
                if (tableSuccess.Item.Table.Output.Dataset.Width == 0)
                {
                    runSessionContext.RunSessionReporter.ReportFinished(
                        new RunSessionStateModel.Success(ComputationResultSuccessPayload.Nothing)
                    );
                    return;
                }

                var itemsDict = await BuildRecordItemsAsync(rO, tableSuccess);
                var item = new RunSessionStateModel.Success(ComputationResultSuccessPayload.NewRecord(itemsDict));
                runSessionContext.RunSessionReporter.ReportFinished(item);
            }
            else
            {
                // Covers failures, cancellations, running states and non-table successes such as
                // scalar or void; a table success never arrives here, so the mapper's TableResult
                // exception is not triggered from this call.
                runSessionContext.RunSessionReporter.ReportFinished(
                    RunSessionAgentMapper.MapState(runSessionState)
                );
            }
        }

        /// <summary>
        /// Requires exactly one row and walks every field of it, so the dictionary has one entry
        /// per column; a repeated column name would overwrite the earlier entry.
        /// </summary>
        private async Task<Dictionary<string, ComputationResultRecordValue>> BuildRecordItemsAsync(
            RunSessionResultOutput.Record record,
            RunSessionSuccessResult.TableResult recordResult)
        {
            var rowsCount = recordResult.Item.Table.Output.Dataset.Length;
            if (rowsCount == 0)
            {
                throw new Exception("Result dataset has no rows.");
            }

            if (rowsCount > 1)
            {
                throw new Exception("Result dataset has multiple rows. Only one row expected.");
            }

            // Holds the configured streamed column's name, or null when no streamed column is
            // configured.
            var streamedColumnName = OptionExt.OptionMap(record.streamedColumn, x => x.ColumnName).AsNullableString();

            Dictionary<string, ComputationResultRecordValue> items = new Dictionary<string, ComputationResultRecordValue>();
            Dataset dataset = recordResult.Item.Table.Output.Dataset;
            foreach (Field item in dataset.Fields)
            {
                // Index 0 is the only row, guaranteed by the row-count checks above.
                Cell q = item[0];
                Cell qCell = q;
                // Empty cells become Nothing before any type check, so an empty streamed column is
                // never uploaded.
                if (qCell.IsEmpty)
                {
                    items[item.Name] = ComputationResultRecordValue.Nothing;
                    continue;
                }

                if (qCell is Cell.Text qText) 
                {
                    // Both conditions are needed: streamed-column text at or under the threshold
                    // falls through and is stored inline as Text like any other column.
                    if (item.Name == streamedColumnName && qText.Item.Length > StreamingThreshold)
                    {
                        var column = OptionExt.ValueOrThrowException(record.streamedColumn, "Streamed column config not found");
                        // The configured encoding name is the default; Encoding.GetEncoding throws
                        // for an unknown name, which fails the whole record.
                        Encoding encoding = Encoding.GetEncoding(column.Encoding);
                        // When an encoding column is configured, its value in the same row may
                        // override the default; if the field is absent or its value cannot be
                        // resolved, the configured encoding stays.
                        if (OptionExt.IsSome(column.EncodingColumnName))
                        {
                            Microsoft.FSharp.Core.FSharpOption<Field> foundField = dataset.FindField(column.EncodingColumnName.Value);
                            if (OptionExt.IsSome(foundField)
                                && this.TryParseEncodingColumnValue(foundField.Value[0].ToString(), out var parsedEncoding))
                            {
                                encoding = parsedEncoding;
                            }
                        }

                        var pushTableColumnObject = new PushTableColumnObject(qText.Item, column, encoding);
                        // The record value holds only the mailbox token under which the text is
                        // uploaded, not the text itself.
                        items[item.Name] = ComputationResultRecordValue.NewStreamed(column.OutputMailboxDataToken);
                        // Awaiting this returns once the upload has been started, not once it has
                        // finished, so the remaining columns are built while the upload runs.
                        await StartSendingTableColumnInBackgroundAsync(pushTableColumnObject);
                        continue;
                    }

                    // Long text outside the streamed column cannot be sent: for example, 40000
                    // characters in any other column throws here and fails the record.
                    if (qText.Item.Length > StreamingThreshold)
                    {
                        throw new Exception($"Column [{item.Name}] can't be transferred to the computation due to the size limit restrictions. Column too long.");
                    }

                    items[item.Name] = ComputationResultRecordValue.NewText(qText.Item);
                    continue;
                }
                else if (qCell is Cell.Error)
                {
                    // A single error cell fails the whole record rather than producing a partial
                    // dictionary.
                    throw new Exception($"Column [{item.Name}] has error.");
                }

                // Any other non-empty cell kind is sent as the text produced by its ToString.
                items[item.Name] = ComputationResultRecordValue.NewText(q.ToString());
            }

            return items;
        }

        /// <summary>
        /// Accepts either a full media type with a charset or a bare encoding name. For example,
        /// "text/plain; charset=utf-8" resolves through its charset, "utf-8" fails media-type
        /// parsing and resolves as a name, and "text/plain" parses without a charset, then fails as
        /// a name and returns false. Lookup exceptions are swallowed.
        /// </summary>
        private bool TryParseEncodingColumnValue(string value, out Encoding encoding)
        {
            encoding = null;

            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // A value that parses as a media type but names an unknown charset returns false here
            // without trying the whole value as a name.
            if (MediaTypeHeaderValue.TryParse(value, out var mediaType)
                && mediaType.CharSet != null)
            {
                try
                {
                    encoding = Encoding.GetEncoding(mediaType.CharSet);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // Used when the value is not a media type or has no charset parameter, so the whole
            // value is treated as an encoding name.
            try
            {
                encoding = Encoding.GetEncoding(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Task.Factory.StartNew with an async lambda yields a Task&lt;Task&gt;, and awaiting it
        /// waits only for the outer task, which completes when the lambda reaches its first
        /// incomplete await. Every exception inside the upload is caught and reported on the
        /// provider pipe, so none reaches the caller.
        /// </summary>
        private async Task StartSendingTableColumnInBackgroundAsync(PushTableColumnObject pushTableColumnObject)
        {
            if (pushTableColumnObject == null)
            {
                throw new ArgumentNullException(nameof(pushTableColumnObject));
            }

            await Task.Factory.StartNew(async (state) =>
            {
                PushTableColumnObject castedState = (PushTableColumnObject)state;

                using (CancellationTokenSource uploadCts = new CancellationTokenSource())
                {
                    try
                    {
                        // The five-minute limit starts before the text is encoded, so it covers
                        // both encoding and the save call.
                        uploadCts.CancelAfter(TimeSpan.FromMinutes(5));
                        CancellationToken cancellationToken = uploadCts.Token;
                        var streamedResponseColumn = castedState.StreamedResponseColumn;

                        // The whole text is encoded into one byte array in memory before it is
                        // uploaded.
                        using (var ms = new MemoryStream(castedState.Encoding.GetBytes(castedState.Str)))
                        {
                            await _runSessionResultPublishingService.SavePartialData(ms, streamedResponseColumn.OutputMailboxDataToken, cancellationToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation from the five-minute timer lands here and is reported as a
                        // timeout against the column's mailbox token.
                        _runSessionProviderPipe.Report(
                            new RunSessionProviderEvent.PartialStreamUploadFailed(
                                castedState.StreamedResponseColumn.OutputMailboxDataToken,
                                "Unable to push partial stream. Timeout occured"
                                )
                            );
                    }
                    catch (Exception e)
                    {
                        // Any other failure is reported against the same token, with the exception
                        // message appended to the fixed text.
                        _runSessionProviderPipe.Report(
                            new RunSessionProviderEvent.PartialStreamUploadFailed(
                                castedState.StreamedResponseColumn.OutputMailboxDataToken,
                                "Unable to push partial stream" + e.Message
                                )
                            );
                    }
                }
            }, pushTableColumnObject);
        }
    }
}
