/*
 * Collects JSON mapping rules, each pairing a JSONPath with an asynchronous binder, and later runs
 * them over a JToken to fill columns of a ColumnScope. MatchColumn adds a rule that writes the
 * first matched token into a named column. AddHandler adds a rule that hands every matched token
 * to a caller-supplied handler along with a running row index. Where and Negate change the most
 * recently added rule, so they must follow a rule-adding call. ProcessAsync runs the rules one at
 * a time, in the order they were added, each in the child scope that GetOrCreateChildScope returns
 * for that rule.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

internal sealed class JsonMappingBuilder : ColumnRegistry, IRuleBuilder
{
    /// <summary>
    /// Rules are kept in insertion order, which is both the execution order in ProcessAsync and
    /// what decides which rule Where and Negate change.
    /// </summary>
    private readonly List<MappingRule> _rules;

    public JsonMappingBuilder()
    {
        _rules = new();
    }

    public async Task ProcessAsync(ColumnScope scope, JToken json, CancellationToken cancellationToken)
    {
        foreach (var rule in _rules)
        {
            // Cancellation is checked only between rules, and the token is not passed to the
            // binder, so a rule that has started is awaited to completion.
            cancellationToken.ThrowIfCancellationRequested();
            // SelectTokens yields every token matching the rule's JSONPath, and the binder is
            // invoked even when nothing matches.
            var selectedTokens = json.SelectTokens(rule.GetPath());
            var task = rule.GetBinder().Invoke(scope.GetOrCreateChildScope(rule), rule, selectedTokens);
            await task;
        }
    }

    private static Task Integrate(string columnName, MappingRule rule, ColumnScope scope,
        IEnumerable<JToken> values)
    {
        // The row limit is set to null here, whereas ApplyHandlerAsync sets a numeric index for
        // each token.
        scope.SetRowLimit(null);

        // Only the first matched token is used. With no match, the method completes without
        // touching the scope.
        var value = values.FirstOrDefault();
        //if JToken is null then return
        if (value == null) return Task.CompletedTask;

        // A rule-level filter replaces the default check. Without one, the column is written only
        // when the scope's filter args contain the column name.
        if (rule.HasFilter())
        {
            if (!rule.GetFilter()(scope.GetFilterArgs())) return Task.CompletedTask;
        }
        else
        {
            if (!scope.GetFilterArgs().Contains(columnName)) return Task.CompletedTask;
        }

        var column = scope.GetOrAddColumn(columnName, false);
        var jValue = value.Value<JValue>();
        JsonValueConverter.AddJValue(column, jValue, false);

        //defines a column`s type
        ApplyTypeHint(jValue, column);

        return Task.CompletedTask;
    }

    IRuleBuilder ColumnRegistry.MatchColumn(string path, string columnName)
    {
        // The lambda captures columnName, so each rule writes to the column named when the rule
        // was registered.
        _rules.Add(new MappingRule(path, (scope, rule, tokens) => Integrate(columnName, rule, scope, tokens)));
        return this;
    }

    IRuleBuilder IRuleBuilder.Negate()
    {
        // Marks the last added rule as required and throws when no rule exists yet.
        if (!_rules.Any()) throw new Exception("NoMappingOrExtraction");
        _rules.Last().SetRequired(true);
        return this;
    }

    IRuleBuilder IRuleBuilder.Where(Func<FilterArgs, bool> predicate)
    {
        // Attaches the predicate to the last added rule only, replacing any earlier filter on it.
        // Integrate then uses it instead of the column-name check.
        if (!_rules.Any()) throw new Exception("NoMappingOrExtraction");
        _rules.Last().SetFilter(predicate);
        return this;
    }

    private static async Task ApplyHandlerAsync(ColumnScope scope, MappingRule rule, IEnumerable<JToken> tokens,
        TokenHandler handler)
    {
        // Tokens are handled strictly one after another. Before each one, the scope's row limit is
        // set to that token's position, so three matches get 0, 1 and 2.
        var index = 0;
        foreach (var token in tokens)
        {
            scope.SetRowLimit(index++);
            await handler(scope, rule, token);
        }
    }

    ColumnRegistry ColumnRegistry.AddHandler(string path, TokenHandler handler)
    {
        _rules.Add(new MappingRule(path, (scope, rule, tokens) => ApplyHandlerAsync(scope, rule, tokens, handler)));
        return this;
    }

    /// <summary>
    ///     Mapping <see cref="JToken" /> type to <see cref="DynamicProtoColumn.MappingTypeHint" />
    /// </summary>
    public static void ApplyTypeHint(JToken token, DynamicProtoColumn column)
    {
        // An existing hint is never overwritten, so the first value that produces a hint decides
        // it. Token types without a case, such as Null, leave the hint at NA. For example, a
        // column whose first value is null and whose second is 5 ends up as Number.
        if (column.TypeHint != DynamicProtoColumn.MappingTypeHint.NA) return;
        switch (token.Type)
        {
            case JTokenType.Object:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Object);
                break;
            case JTokenType.Array:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Array);
                break;
            case JTokenType.Integer:
            case JTokenType.Float:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Number);
                break;
            case JTokenType.String:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.String);
                break;
            case JTokenType.Boolean:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Boolean);
                break;
            case JTokenType.Date:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Date);
                break;
            case JTokenType.Bytes:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Bytes);
                break;
            case JTokenType.Guid:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Guid);
                break;
            case JTokenType.Uri:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Uri);
                break;
            case JTokenType.TimeSpan:
                column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Timespan);
                break;
        }
    }

    /// <summary>
    /// Rejects a builder on which no rule was ever registered.
    /// </summary>
    internal void EnsureRules()
    {
        if (!_rules.Any()) throw new Exception("NoMappingOrExtraction");
    }

    internal sealed class MappingRule
    {
        /// <summary>
        /// A fresh Guid is created per instance, so two rules with the same path and binder still
        /// have distinct ids.
        /// </summary>
        private readonly Guid _id;
        private readonly string _path;
        /// <summary>
        /// Set only through Negate and false otherwise.
        /// </summary>
        private bool _required;
        private readonly TokensHandler _binder;
        /// <summary>
        /// Null means no filter, which is what HasFilter tests.
        /// </summary>
        private Func<FilterArgs, bool> _filter;

        public MappingRule(string path, TokensHandler binder)
        {
            _path = path;
            _binder = binder;
            _id = Guid.NewGuid();
        }

        public Guid GetId() => _id;

        public string GetPath() => _path;

        public bool IsRequired() => _required;

        public void SetRequired(bool required) => _required = required;

        public TokensHandler GetBinder() => _binder;

        public Func<FilterArgs, bool> GetFilter() => _filter;

        public void SetFilter(Func<FilterArgs, bool> filter) => _filter = filter;

        public bool HasFilter() => GetFilter() != null;
    }

    /// <summary>
    /// Per-token callback used by AddHandler rules, invoked once for each matched token.
    /// </summary>
    public delegate Task TokenHandler(ColumnScope scope, MappingRule rule, JToken token);

    /// <summary>
    /// Binder stored on each rule, which receives every token matched by the rule's path in one
    /// call.
    /// </summary>
    public delegate Task TokensHandler(ColumnScope scope, MappingRule rule, IEnumerable<JToken> tokens);
}
