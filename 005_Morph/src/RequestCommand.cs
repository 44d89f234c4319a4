using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using Dataset = Morph.FSContracts.Dataset;

/// <summary>
/// A writer service providing methods for transmitting values back to a remote server.
/// </summary>
/// <typeparam name="TRequestIn">Request type on input.</typeparam>
/// <typeparam name="TRequestOut">Request type to hand over on output.</typeparam>
internal class RequestCommand<TRequestIn, TRequestOut> :
    BatchingRequest<TRequestIn, TRequestOut>,
    IIntegratorRequest<TRequestIn, TRequestOut>,
    IBatchingConfigurable<TRequestIn, TRequestOut>
{
    private readonly IntegratorRequestService irs;

    internal RequestCommand(IntegratorRequestService irs)
    {
        this.irs = irs;
    }

    #region Private fields

    private Func<IntegratorContext, string> uriBuilder;
    private RowObjectMapper<TRequestIn, TRequestOut> irtoMapper;
    private FallbackChain<TRequestIn, TRequestOut> batchingStrategy;
    private static readonly HttpMethod customMethod = new HttpMethod(StringResolver.Lookup(-1523362362));

    #endregion

    #region Public methods for concrete HTTP methods

    /// <summary>
    /// Sends <see cref="Dataset"/> to a remote service using HTTP DELETE method.
    /// </summary>
    /// <returns>Returns a <see cref="CommandResult"/> instance in an async manner.</returns>
    public Task<CommandResult> SendDelete(QueryArgs queryArgs, Dataset data,
        CancellationToken cancellationToken)
    {
        return SendAsync(queryArgs, data, HttpMethod.Delete, cancellationToken);
    }

    /// <summary>
    /// Sends <see cref="Dataset"/> to a remote service using a custom HTTP method.
    /// </summary>
    /// <returns>Returns a <see cref="CommandResult"/> instance in an async manner.</returns>
    public Task<CommandResult> SendCustom(QueryArgs queryArgs, Dataset data,
        CancellationToken cancellationToken)
    {
        return SendAsync(queryArgs, data, customMethod, cancellationToken);
    }

    /// <summary>
    /// Sends <see cref="Dataset"/> to a remote service using HTTP PUT method.
    /// </summary>
    /// <returns>Returns a <see cref="CommandResult"/> instance in an async manner.</returns>
    public Task<CommandResult> SendPut(QueryArgs queryArgs, Dataset data,
        CancellationToken cancellationToken)
    {
        return SendAsync(queryArgs, data, HttpMethod.Put, cancellationToken);
    }

    /// <summary>
    /// Sends <see cref="Dataset"/> to a remote service using HTTP POST method.
    /// </summary>
    /// <returns>Returns a <see cref="CommandResult"/> instance in an async manner.</returns>
    public Task<CommandResult> SendPost(QueryArgs queryArgs, Dataset data,
        CancellationToken cancellationToken)
    {
        return SendAsync(queryArgs, data, HttpMethod.Post, cancellationToken);
    }

    /// <summary>
    /// Shared body of the four Send methods: loops batches from offset zero until the strategy
    /// reports completion or the returned count reaches the row count of the input dataset.
    /// </summary>
    private async Task<CommandResult> SendAsync(QueryArgs queryArgs, Dataset data, HttpMethod method,
        CancellationToken cancellationToken)
    {
        // Only queryArgs is checked here; data is dereferenced for its length just below, so a
        // null dataset fails there instead.
        if(queryArgs == null) throw new ArgumentNullException(nameof(queryArgs));


        // The context carries the URI builder, so UsingUriBuilder must have run before any send.
        var context = new IntegratorContext(queryArgs, FilterArgs.None, uriBuilder);

        var fetchOffset = 0;
        // Loop bound in rows; with an empty dataset the do-while still runs one batch before the
        // bound is tested.
        var fetchStep = data.Length;
        // One output column collects a reply label per row, in row order, and is appended after
        // the input fields.
        var responseContainer = new ColumnAssembler(StringResolver.Lookup(-1523444442));
        // Labels of marked rows are returned to the caller separately, alongside the full result.
        var errorRows = new List<string>();


        do
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The strategy continues from fetchOffset and reports the new absolute offset through
            // GetCount.
            var batch = await batchingStrategy.ExecuteAsync(fetchOffset, context, data, irtoMapper, method,
                irs, cancellationToken);

            // An empty (None) outcome ends the loop early and returns no error list, even if earlier
            // batches added errors.
            if (batch.GetKind() == BatchingOutcome.BatchingKind.None)
                return new CommandResult(new Dataset(MaterializeData(data, [responseContainer])), null);

            foreach (var item in batch.GetItems())
            {
                // Marked items become error cells in the column, and their labels are also
                // collected for the result.
                if (item.IsMarked())
                {
                    responseContainer.AddError(item.GetLabel());
                    errorRows.Add(item.GetLabel());
                }
                else
                {
                    responseContainer.Add(item.GetLabel());
                }
            }

            // Assigned rather than added, because the outcome already holds the absolute position;
            // for example, 100 rows in batches of 40 give 40, 80, 100.
            fetchOffset = batch.GetCount();
        }
        while (fetchOffset < fetchStep);

        // Lazy: the length check runs only when the dataset enumerates its fields, not when
        // CommandResult is built.
        static IEnumerable<Field> MaterializeData(Dataset data, ProtoColumn[] outputColumns)
        {
            foreach (var item in data.Fields)
                yield return item;

            foreach (var protoColumn in outputColumns)
            {
                // Each reply column must have exactly one entry per input row, otherwise the
                // columns would be misaligned.
                if (protoColumn.Length != data.Length)
                    throw new Exception($"Length of column {protoColumn.Name} did not match to length of input dataset. Operator may work incorrectly.");

                yield return protoColumn.ToField();
            }
        }

        return new CommandResult(new Dataset(MaterializeData(data, [responseContainer])), errorRows);
    }

    #endregion

    #region Fluent API section

    IBatchingConfigurable<TRequestIn, TRequestOut>
        IIntegratorRequest<TRequestIn, TRequestOut>.UsingMapper(RowObjectMapper<TRequestIn, TRequestOut> mapper)
    {
        this.irtoMapper = mapper;
        return this;
    }

    BatchingRequest<TRequestIn, TRequestOut>
        IBatchingConfigurable<TRequestIn, TRequestOut>.UsingBatchingStrategy(
            Action<BatchingStrategyContext<TRequestIn, TRequestOut>> strategy)
    {
        // A fresh chain per call, so calling this again replaces the earlier strategy and does not
        // extend it.
        var iBatchingStrategy = new FallbackChain<TRequestIn, TRequestOut>();
        strategy.Invoke(iBatchingStrategy);
        this.batchingStrategy = iBatchingStrategy;

        return this;
    }

    RequestCommand<TRequestIn, TRequestOut> BatchingRequest<TRequestIn, TRequestOut>.UsingUriBuilder(
        Func<IntegratorContext, string> uriBuilder)
    {
        this.uriBuilder = uriBuilder;
        return this;
    }

    #endregion
}
