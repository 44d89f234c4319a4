using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Suggestions;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public static class SuggestionRunner
{
    static AnalysisWorker? controller = null;

    /// <summary>
    /// The order of this array fixes the order of the harnesses and therefore of the returned
    /// findings.
    /// </summary>
    static readonly Func<Field, Suggestion>[] getters =
        [
            field => new PhoneNumberSuggestion(field),
            field => new SuspiciousDuplicateSuggestion(field),
            field => new SuspiciousFractionalSuggestion(field),
            field => new SuspiciousPositiveNegativeSuggestion(field),
            field => new SystemCharactersSuggestion(field),
            field => new TextAsExponentialNumberSuggestion(field),
            field => new TextNumberSuggestion(field),
            field => new TextNumberWithCommaSuggestion(field),
            field => new TextWithRepeatingSpacesSuggestion(field),
            field => new TrailingSpaceSuggestion(field),
            field => new WhitespaceSuggestion(field),
            field => new WrappedInQuotesSuggestion(field)
        ];


    /// <summary>
    /// The number of suggestion types currently being considered.
    /// </summary>
    public static int GetFactoryCount() => getters.Length;

    /// <summary>
    /// Runs every suggestion harness for the given field in parallel, stores the findings on
    /// <c>Column.Suggestions</c> and returns them.
    /// </summary>
    /// <param name="field">The field whose column is analyzed.</param>
    /// <param name="cancellationToken">Cancels the analysis.</param>
    /// <param name="tick">Optional callback invoked after every harness completes, for progress reporting.</param>
    public static SuggestionBase[] GetSuggestions(Field field, CancellationToken cancellationToken, Action? tick)
    {
        SuggestionBase[] findings = FindingsForField(field, true, tick, cancellationToken);
        // If the column was already cached, this stores the same array again.
        field.Column.Suggestions = FSharpOption<SuggestionBase[]>.Some(findings);
        return findings;
    }

    /// <summary>
    /// Schedules a background suggestion pass for every field of the given dataset. If a pass is
    /// already running, it is preempted in favor of the new dataset. Fields already carrying
    /// <c>Column.Suggestions</c> are reported to <paramref name="callbacks"/> and are not re-analyzed.
    /// </summary>
    public static void EnqueueDataset(Dataset dataset, DatasetCallbacks? callbacks, CancellationToken cancellationToken) {
        // The worker is created on the first call and reused by every later call.
        if (controller == null) controller = new();
        controller.Enqueue(dataset, callbacks, cancellationToken);
    }

    /// <summary>
    /// Executes every suggestion harness for the given field and returns the findings. Does not
    /// assign <c>Column.Suggestions</c>; the caller is responsible for storage.
    /// </summary>
    /// <param name="field">The field whose column is analyzed.</param>
    /// <param name="useParallelism">When true, harnesses run on the thread pool.</param>
    /// <param name="tick">Optional callback invoked after every harness completes, for progress reporting.</param>
    static SuggestionBase[] FindingsForField(Field field, bool useParallelism, Action? tick, CancellationToken cancellationToken)
    {
        ColumnBase column = field.Column;
        // A column that already carries a set is returned as is, without running the harnesses or
        // loading the profile.
        if (FSharpOption<SuggestionBase[]>.get_IsSome(column.Suggestions))
            return column.Suggestions.Value;


        // Create the suggestion harnesses to act on this field.
        SuggestionBase[] suggestions = new SuggestionBase[getters.Length];
        for (int i = 0; i < suggestions.Length; i++)
            suggestions[i] = getters[i](field);


        // Get the data loaded.
        _ = field.GetProfile(cancellationToken);

        if (useParallelism)
        {
            Parallel.For(0, suggestions.Length, i =>
            {
                suggestions[i].Run(cancellationToken);
                // Harnesses run concurrently here, so tick can be invoked from several threads at
                // once and in any order.
                tick?.Invoke();
            });
        }
        else
        {
            foreach (SuggestionBase suggestion in suggestions)
            {
                cancellationToken.ThrowIfCancellationRequested();
                suggestion.Run(cancellationToken);
                tick?.Invoke();
            }
        }

        // Only harnesses that found issues are returned. An empty array means the column was
        // analysed and is clean, which differs from None.
        return suggestions.Where(by => by.FoundIssues).ToArray();
    }

    /// <summary>
    /// Whether the field's column currently has a suggestion set. This is a storage check,
    /// independent of whether any findings actually fired (an empty result is distinguishable from
    /// "never run"; see <c>Column.Suggestions</c>).
    /// </summary>
    static bool Internal_hasCachedSuggestions(Field? field)
    {
        if (field == null)
            return false;

        FSharpOption<SuggestionBase[]> suggestions = field.Column.Suggestions;
        // The null check covers None, which F# represents as null.
        return suggestions != null && FSharpOption<SuggestionBase[]>.get_IsSome(suggestions);
    }

    /// <summary>
    /// Whether every field of the dataset currently has a computed suggestion set stored on its column.
    /// Intended as a fast check so callers can skip work (e.g. installing event handlers) when suggestions
    /// have already been collected.
    /// </summary>
    public static bool AllColumnsHaveSuggestions(Dataset? dataset)
    {
        if (dataset == null) return false;
        // A dataset with no fields counts as fully analysed, since All is true on an empty
        // sequence.
        return dataset.Fields.All(Internal_hasCachedSuggestions);
    }

    /// <summary>
    /// Whether <c>Column.Suggestions</c> already carries an explicit set for every field of the
    /// first output of every action of the table.
    /// </summary>
    public static bool AllOutputsAnalyzed(Table table)
    {
        if (table.Actions is not { } actions) return false;
        // A missing or non-matching first output gives a null dataset, which counts as not
        // analysed. An empty action list gives true.
        return actions.Select(by => by.FirstOutput).All(by => AllColumnsHaveSuggestions(((MetaDataset?)by)?.Dataset));
    }

    sealed class AnalysisWorker
    {
        /// <summary>
        /// This sentinel is never a caller's dataset, so while idle the ReferenceEquals test in
        /// Enqueue never matches.
        /// </summary>
        static readonly Dataset emptyDataset = new Dataset(Array.Empty<Field>());

        readonly object sync = new object();
        AnalysisRequest? pending;
        CancellationTokenSource? currentSource;
        AutoResetEvent? signal;
        Thread? thread;
        Dataset current = emptyDataset;

        /// <summary>
        /// Queues the dataset for analysis, replacing any pending request and cancelling the running one.
        /// Does nothing when the dataset is the one currently being analyzed.
        /// </summary>
        public void Enqueue(Dataset dataset, DatasetCallbacks? callbacks, CancellationToken cancellationToken)
        {
            lock (sync)
            {
                // Reference equality only. A request for the dataset already being analyzed is
                // dropped, but an equal yet distinct instance starts a new pass.
                if (ReferenceEquals(current, dataset))
                    return;

                pending = new AnalysisRequest(dataset, callbacks, cancellationToken);
                // Only the newest request is kept. The running pass is cancelled through its
                // linked source, and the loop picks up the replacement on its next turn.
                currentSource?.Cancel();

                if (thread == null)
                {
                    signal = new AutoResetEvent(false);
                    thread = new Thread(Loop)
                    {
                        IsBackground = true,
                        Name = ResourceStrings.GetString(548452563)
                    };
                    thread.Start();
                }

                // AutoResetEvent folds several Set calls into one wake-up. That is enough because
                // the loop reads the single pending slot under the lock.
                signal!.Set();
            }
        }

        void Loop()
        {
            while (true)
            {
                signal!.WaitOne();

                AnalysisRequest? request;
                CancellationTokenSource source;
                lock (sync)
                {
                    request = pending;
                    // A wake-up can find no request after an earlier turn already consumed it. In
                    // that case the worker waits again.
                    if (request == null)
                        continue;

                    pending = null;
                    current = request.Dataset;
                    // The source is linked so that both the caller's token and a later Enqueue can
                    // stop this pass.
                    source = CancellationTokenSource.CreateLinkedTokenSource(request.Token);
                    currentSource = source;
                }

                try
                {
                    Analyze(request.Dataset, request.Progress, source.Token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The sentinel is restored so that the same dataset can be queued again once
                    // its pass ends. Fields already stored are then skipped.
                    lock (sync)
                    {
                        currentSource = null;
                        current = emptyDataset;
                    }
                    source.Dispose();
                }
            }
        }

        static void Analyze(Dataset dataset, DatasetCallbacks? callbacks, CancellationToken cancellationToken)
        {
            foreach (Field field in dataset.Fields)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // In F#, None is represented as null, so a non-null value means this column
                // already has a stored set. Its callback receives false to mark it as not newly
                // computed.
                if (field.Column.Suggestions != null)
                {
                    callbacks?.FieldChanged?.Invoke(dataset, field, false);
                }
                else
                {
                    // The harnesses run one after another while RunController reports a run, and
                    // on the thread pool otherwise.
                    SuggestionBase[] findings = FindingsForField(field, !RunController.IsRunning(), null, cancellationToken);
                    // This check stops findings cut short by cancellation from being stored as a
                    // finished result.
                    cancellationToken.ThrowIfCancellationRequested();
                    field.Column.Suggestions = FSharpOption<SuggestionBase[]>.Some(findings);
                    callbacks?.FieldChanged?.Invoke(dataset, field, true);
                }
            }

            callbacks?.DatasetChanged?.Invoke(dataset);
        }

        internal sealed record AnalysisRequest(Dataset Dataset, DatasetCallbacks? Progress, CancellationToken Token);
    }
}
