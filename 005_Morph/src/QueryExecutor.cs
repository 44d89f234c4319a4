/*
 * Runs GET, custom-body and header-only requests through an integrator request service, behind a
 * builder chain that must finish before any request. Create returns the executor as
 * IRequestBuilder, and CreateUriIntegrator stores the URL factory. Then AddResponseHandler
 * installs the paging check and its callback, or CreatePipeline installs a check that always
 * answers false, so only one request is made. Each query builds a fresh IntegratorContext from its
 * arguments and that URL factory.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Executes requests through an integrator request service and collects the responses,
/// following further pages for as long as the configured paging check asks for it.
/// </summary>
internal sealed partial class QueryExecutor : IRequestBuilder, IRequestConfigurable
{
    private readonly IntegratorRequestService requestService;
    /// <summary>
    /// Both paging delegates stay null until AddResponseHandler or CreatePipeline runs, so one of
    /// them must be called before the paging queries.
    /// </summary>
    private Func<IntegratorContext, JToken, bool> hasNextPage;
    private Action<IntegratorContext, JToken> onNextPage;
    private Func<IntegratorContext, string> urlFactory;

    private QueryExecutor(IntegratorRequestService requestService)
    {
        this.requestService = requestService;
    }

    public static IRequestBuilder Create(IntegratorRequestService requestService)
    {
        return new QueryExecutor(requestService);
    }

    IRequestConfigurable IRequestBuilder.CreateUriIntegrator(Func<IntegratorContext, string> urlFactory)
    {
        this.urlFactory = urlFactory;
        return this;
    }

    QueryExecutor IRequestConfigurable.AddResponseHandler(Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage)
    {
        this.hasNextPage = hasNextPage;
        this.onNextPage = onNextPage;
        return this;
    }

    QueryExecutor IRequestConfigurable.CreatePipeline()
    {
        hasNextPage = (context, token) => false;
        onNextPage = (context, token) => { };
        return this;
    }

    /// <summary>
    /// Requests all pages and converts the tokens found at the given path into entities.
    /// When no path is given, each whole response is converted.
    /// </summary>
    public async Task<IList<TEntity>> GetEntitiesAsync<TEntity>(string tokenPath, QueryArgs queryArgs, FilterArgs filterArgs, CancellationToken cancellation)
    {
        if (queryArgs == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523444426));

        cancellation.ThrowIfCancellationRequested();

        var entities = new List<TEntity>();
        // A new context per call means that paging state set by onNextPage during one query does
        // not carry over to the next.
        var context = new IntegratorContext(queryArgs, filterArgs, urlFactory);
        JToken response = null;

        do
        {
            response = await requestService.GetRequest(context).ExecuteGetJToken(cancellation);

            // The check runs twice per response: here, and again in the loop condition after
            // onNextPage has updated the context. The loop goes on only when the check still
            // returns true on that second call.
            if (hasNextPage(context, response))
                onNextPage(context, response);

            // With a path such as $.items[*] and a response holding three items, three tokens are
            // converted; with no path, the whole response counts as one token.
            IEnumerable<JToken> tokens = tokenPath == null
                ? new JToken[] { response }
                : response.SelectTokens(tokenPath);

            foreach (JToken token in tokens)
            {
                TEntity entity = token.ToObject<TEntity>();
                // Tokens that convert to null, such as a JSON null for a reference type, are
                // skipped rather than added.
                if (entity != null)
                    entities.Add(entity);
            }
        }
        while (hasNextPage(context, response));

        return entities;
    }

    /// <summary>
    /// Sends custom requests built by the body factory and returns every page's response.
    /// </summary>
    public async Task<IList<JToken>> GetTokensAsync(QueryArgs queryArgs, RequestBodyFactory bodyFactory, FilterArgs filterArgs, CancellationToken cancellation)
    {
        if (queryArgs == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523444426));

        cancellation.ThrowIfCancellationRequested();

        var responses = new List<JToken>();
        var context = new IntegratorContext(queryArgs, filterArgs, urlFactory);
        JToken response = null;

        do
        {
            response = await requestService.CustomRequest(context, bodyFactory).ExecuteGetJToken(cancellation);

            if (hasNextPage(context, response))
                onNextPage(context, response);

            responses.Add(response);
        }
        while (hasNextPage(context, response));

        return responses;
    }

    /// <summary>
    /// Sends a request and reads only the response headers.
    /// </summary>
    public async Task ExecuteHeadersAsync(QueryArgs queryArgs, CancellationToken cancellation)
    {
        if (queryArgs == null)
            throw new ArgumentNullException(StringResolver.Lookup(-1523444426));

        cancellation.ThrowIfCancellationRequested();

        var context = new IntegratorContext(queryArgs, FilterArgs.None, urlFactory);
        await requestService.GetRequest(context).ExecuteGetHeaders(cancellation);
    }

    /// <summary>
    /// Checks that entity types from the integrator assemblies, and the types of their
    /// properties from those assemblies, are excluded from renaming.
    /// </summary>
    [Conditional("DEBUG")]
    protected static void ValidateAssemblies<TEntity>()
    {
        // Calls to this method are dropped at compile time unless DEBUG is defined in the calling
        // build. The set holds full assembly display names, but the early return below only tests
        // whether the entity's simple name occurs inside either of them; entity types outside both
        // assemblies are not checked.
        var assemblyNames = new HashSet<string>
        {
            typeof(IntegratorContext).Assembly.GetName().ToString(),
            typeof(DataConnectorBase).Assembly.GetName().ToString()
        };
        var entityType = typeof(TEntity);

        if (assemblyNames.All(name => !name.Contains(entityType.Assembly.GetName().Name)))
            return;

        ScanType(entityType, 0);

        void ScanType(Type type, int depth)
        {
            // The depth cap of 20 stops the recursion on type graphs that refer back to
            // themselves, such as a property whose type is its own declaring type.
            if (depth > 20)
                return;

            ObfuscationAttribute attribute = type.GetCustomAttributes(typeof(ObfuscationAttribute), false)
                .OfType<ObfuscationAttribute>()
                .FirstOrDefault();

            if (attribute == null)
                throw new Exception($"{StringResolver.Lookup(-1523444463)}{type}{StringResolver.Lookup(-1523444478)}");

            // Each of these checks throws with the offending type in the message. The attribute
            // must exist, its Feature text must contain the looked-up text ignoring case, and both
            // Exclude and ApplyToMembers must be true.
            if (attribute.Feature.IndexOf(StringResolver.Lookup(-1523444552), StringComparison.InvariantCultureIgnoreCase) == -1)
                throw new Exception($"{StringResolver.Lookup(-1523444565)}{type}{StringResolver.Lookup(-1523444602)}");

            if (!attribute.Exclude)
                throw new Exception($"{StringResolver.Lookup(-1523444565)}{type}{StringResolver.Lookup(-1523444639)}");

            if (!attribute.ApplyToMembers)
                throw new Exception($"{StringResolver.Lookup(-1523444565)}{type}{StringResolver.Lookup(-1523444675)}");

            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (PropertyInfo property in properties)
            {
                // Property types are reduced to the type they carry: int? becomes int, Order[]
                // becomes Order, and IEnumerable<Order> or List<Order> becomes Order. A string
                // implements IEnumerable<char>, so it becomes char and is then skipped.
                Type propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                if (propertyType.IsArray)
                {
                    propertyType = propertyType.GetElementType();
                }
                else if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    propertyType = propertyType.GetGenericArguments()[0];
                }
                else
                {
                    Type elementType = propertyType.GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                        .Select(i => i.GenericTypeArguments[0])
                        .FirstOrDefault();

                    if (elementType != null)
                        propertyType = elementType;
                }

                // Only types whose full assembly name exactly matches one of the two are scanned
                // further, so framework types end that branch.
                if (!assemblyNames.Contains(propertyType.Assembly.GetName().ToString()))
                    continue;

                ScanType(propertyType, depth + 1);
            }
        }
    }
}
