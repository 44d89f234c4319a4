using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Integrators;

/// <summary>
/// Holds a copy of the query arguments, the filter arguments and the column mapping of an integrator context.
/// </summary>
internal sealed class IntegratorRequestContext
{
    private readonly QueryArgs queryArgs;

    private readonly FilterArgs filterArgs;

    private readonly OutputColumnMapping columnMapping;

    /// <summary>
    /// Copies the query args so that later changes to the context do not reach this request; the
    /// filter args are shared by reference.
    /// </summary>
    internal IntegratorRequestContext(IntegratorContext context)
    {
        queryArgs = new QueryArgs(context.QueryArgs);
        // A missing query args or column mapping falls back to the identity mapping, so the
        // mapping is never null here.
        columnMapping = context.QueryArgs?.ColumnMapping ?? OutputColumnMapping.Identity;
        filterArgs = context.FilterArgs;
    }

    public QueryArgs GetQueryArgs()
    {
        return queryArgs;
    }

    public FilterArgs GetFilterArgs()
    {
        return filterArgs;
    }

    public OutputColumnMapping GetColumnMapping()
    {
        return columnMapping;
    }
}
