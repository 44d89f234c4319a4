using System;
using System.Collections;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

[Serializable]
[CompilationMapping(SourceConstructFlags.Exception)]
internal sealed class ProcessingException : System.Exception, System.Collections.IStructuralEquatable
{
    internal ProcessingException() { }
    protected ProcessingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context) { }
    public override string Message
    {
        get
        {
            // The message is a fixed format applied to this instance, so every ProcessingException
            // reports the same text.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProcessingException, string>>(new PrintfFormat<FSharpFunc<ProcessingException, string>, Unit, string, string, ProcessingException>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
    }
    public int GetHashCode(System.Collections.IEqualityComparer comparer) {
      // Every instance hashes to 0, consistent with Equals treating all ProcessingException values
      // as equal.
      return this == null ? 0 : 0;
                                                                            }
    public override int GetHashCode() {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                                      }
    /// <summary>
    /// Two instances are equal whenever the other is any ProcessingException, because the type
    /// carries no fields to compare.
    /// </summary>
    internal bool IsCompatible(System.Exception other, System.Collections.IEqualityComparer comparer) {
      return this == null && other == null
               ? true
               : this != null && (other != null && other is ProcessingException);
                                                                       }
    public bool Equals(object other, System.Collections.IEqualityComparer comparer) {
      var obj = this;
      return other is System.Exception notNull && obj.IsCompatible(notNull, comparer);
    }
    internal bool IsCompatible(System.Exception other) {
      return this == null && other == null
               ? true
               : this != null && (other != null && other is ProcessingException);
                                                                       }
    public override bool Equals(object other) { var obj = this; return other is System.Exception notNull && obj.IsCompatible(notNull); }
}

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class MassReplaceHelper
{
    internal static Tuple<bool, decimal> ToNullableTuple(decimal? value)
    {
        if (value.HasValue)
        {
            return new Tuple<bool, decimal>(true, value.Value);
        }
        return new Tuple<bool, decimal>(false, 0m);
    }

    internal static Field[] ApplyMassReplace(EvaluationContext context, MassReplaceAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        Field[] fields = properties.Item2;
        CancellationToken token = context.CancellationToken;
        string searchValue = action.SearchValue;
        // ToNullableTuple reduces the parsed number to a flag and a value; the 0 stored on failure
        // is never read because the flag is checked first.
        Tuple<bool, decimal> searchNumber = ToNullableTuple(NumberUtil.ParseTextToNumber(action.SearchValue, true));
        Tuple<bool, decimal> replaceNumber = ToNullableTuple(NumberUtil.ParseTextToNumber(action.ReplaceValue, true));

        Cell replacement;
        // An empty or null replace value blanks the cell rather than writing empty text.
        if (string.IsNullOrEmpty(action.ReplaceValue))
        {
            replacement = Cell.Nothing;
        }
        else if (replaceNumber.Item1)
        {
            replacement = Cell.NewNumber(replaceNumber.Item2);
        }
        else
        {
            replacement = Cell.NewText(action.ReplaceValue);
        }

        FSharpFunc<Cell, bool> matcher;
        // A search value that parses as a number matches only number cells of equal value, and
        // partial matching is then ignored.
        if (searchNumber.Item1)
        {
            matcher = new NumberMatcher(searchNumber.Item2);
        }
        else if (action.AllowPartialMatch)
        {
            matcher = new PartialTextMatcher(searchValue);
        }
        else
        {
            matcher = new ExactTextMatcher(searchValue);
        }

        FSharpFunc<Cell, Cell> replacer;
        // Substring replacement applies only when both search and replace values are non-numeric
        // text; if either parses as a number, the whole matched cell is replaced instead.
        if (action.ReplaceMatchingPart && !searchNumber.Item1 && !replaceNumber.Item1)
        {
            replacer = new TextReplacer(action, searchValue);
        }
        else
        {
            replacer = new ConstantCellMapper(replacement);
        }

        FSharpFunc<Field, Field> fieldReplacer = new FieldReplacer(action, token, matcher, replacer);
        if (action.ReplaceInAllColumns)
        {
            // Fields are mapped in parallel, so matchers and replacers must not share mutable
            // state.
            return ArrayModule.Parallel.Map<Field, Field>(fieldReplacer, fields);
        }
        // Only the named columns are mapped; ReplaceFieldsIn then writes them back into the full
        // field list so untouched columns keep their place.
        Field[] replacedFields = ArrayModule.Parallel.Map<Field, Field>(fieldReplacer, DatasetModule.SelectFields(action.ColumnNames, fields));
        return DatasetModule.ReplaceFieldsIn(fields, replacedFields);
    }

    [Serializable]
    internal sealed class FieldReplacer : FSharpFunc<Field, Field>
    {
        public MassReplaceAction Action;
        public CancellationToken Token;
        public FSharpFunc<Cell, bool> Matcher;
        public FSharpFunc<Cell, Cell> Replacer;

        internal FieldReplacer(MassReplaceAction action, CancellationToken token, FSharpFunc<Cell, bool> matcher, FSharpFunc<Cell, Cell> replacer)
        {
            Action = action;
            Token = token;
            Matcher = matcher;
            Replacer = replacer;
        }

        public override Field Invoke(Field field)
        {
            string name;
            ColumnBase column;
            MetaColumn metaColumn;
            // A constant column is tested once and rebuilt as a constant of the same length
            // instead of being mapped cell by cell.
            if (field.Column is ConstantColumn constantColumn)
            {
                int length = field.Length;
                Cell constant = constantColumn.Constant;
                Cell cell = Matcher.Invoke(constant) ? Replacer.Invoke(constant) : constant;
                name = field.Name;
                column = new ConstantColumn(length, cell);
                metaColumn = field.MetaColumn;
            }
            else
            {
                // Other columns are mapped cell by cell with the token, so a long replace can be
                // cancelled between cells.
                Field mapped = FieldModule.map(Token, true, new ConditionalCellMapper(Matcher, Replacer), field);
                name = field.Name;
                column = mapped.Column;
                metaColumn = field.MetaColumn;
            }
            // The field keeps its name and metadata; only the column data changes.
            return Action.InvolvedField(name, column, metaColumn);
        }
    }

    [Serializable]
    internal sealed class PartialTextMatcher : FSharpFunc<Cell, bool>
    {
        public string SearchText;

        internal PartialTextMatcher(string searchText)
        {
            SearchText = searchText;
        }

        public override bool Invoke(Cell cell)
        {
            if (cell is Cell.Text text)
            {
                // Contains is ordinal and case-sensitive, so the search text must match letter
                // case exactly.
                return text.Item.Contains(SearchText);
            }
            if (cell is Cell.Error error)
            {
                // Error cells are compared as prefix plus error text, so a search can match an
                // error by its displayed form.
                return string.Concat(StringLookup.LookupString(-1667717934), error.Item).Contains(SearchText);
            }
            return false;
        }
    }

    [Serializable]
    internal sealed class NumberMatcher : FSharpFunc<Cell, bool>
    {
        public decimal Target;

        internal NumberMatcher(decimal target)
        {
            Target = target;
        }

        public override bool Invoke(Cell cell)
        {
            // Decimal equality ignores trailing zeros, so 1.0 matches 1.
            return cell is Cell.Number number && number.Item == Target;
        }
    }

    [Serializable]
    internal sealed class ExactTextMatcher : FSharpFunc<Cell, bool>
    {
        public string SearchText;

        internal ExactTextMatcher(string searchText)
        {
            SearchText = searchText;
        }

        public override bool Invoke(Cell cell)
        {
            if (cell is Cell.Text text)
            {
                return string.Equals(text.Item, SearchText);
            }
            if (cell is Cell.Error error)
            {
                return string.Equals(string.Concat(StringLookup.LookupString(-1667717934), error.Item), SearchText);
            }
            return false;
        }
    }

    [Serializable]
    internal sealed class ConditionalCellMapper : FSharpFunc<Cell, Cell>
    {
        public FSharpFunc<Cell, bool> Predicate;
        public FSharpFunc<Cell, Cell> Mapper;

        internal ConditionalCellMapper(FSharpFunc<Cell, bool> predicate, FSharpFunc<Cell, Cell> mapper)
        {
            Predicate = predicate;
            Mapper = mapper;
        }

        public override Cell Invoke(Cell cell)
        {
            return Predicate.Invoke(cell) ? Mapper.Invoke(cell) : cell;
        }
    }

    [Serializable]
    internal sealed class TextReplacer : FSharpFunc<Cell, Cell>
    {
        public MassReplaceAction Action;
        public string SearchText;

        internal TextReplacer(MassReplaceAction action, string searchText)
        {
            Action = action;
            SearchText = searchText;
        }

        public override Cell Invoke(Cell cell)
        {
            if (cell is Cell.Text text)
            {
                return Cell.NewText(text.Item.Replace(SearchText, Action.ReplaceValue));
            }
            return cell;
        }
    }

    [Serializable]
    internal sealed class ConstantCellMapper : FSharpFunc<Cell, Cell>
    {
        public Cell Value;

        internal ConstantCellMapper(Cell value)
        {
            Value = value;
        }

        public override Cell Invoke(Cell cell)
        {
            // The incoming cell is ignored; every matched cell becomes the same value.
            return Value;
        }
    }
}

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class ImapConnector
{
    internal static Ply.Ply<Unit> EnableUtf8IfSupported(ImapClient client, Unit unit)
    {
        ImapCapabilities capabilities = client.Capabilities;
        // A default token means the ENABLE command cannot be cancelled by the caller's token.
        CancellationToken token = default(CancellationToken);
        if (capabilities.HasFlag(ImapCapabilities.UTF8Accept))
        {
            client.EnableUTF8(token);
        }
        return Ply.TplPrimitives.zero;
    }

    internal static Task<ImapClient> ConnectImapAsync(CancellationToken token, IProtocolLogger logger, ISslCertificateValidator validator, IImapDataConnector connector)
    {
        return Ply.TplPrimitives.runAsTask<ImapClient>(new ImapConnectFlow(token, logger, validator, connector));
    }

    internal static Task<ImapClient> ConnectImapAsync(CancellationToken token, ISslCertificateValidator validator, IImapDataConnector connector)
    {
        return Ply.TplPrimitives.runAsTask<ImapClient>(new ImapConnectStart(token, validator, connector));
    }

    [Serializable]
    internal sealed class ImapConnectFlow : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public CancellationToken Token;
        public IProtocolLogger Logger;
        public ISslCertificateValidator Validator;
        public IImapDataConnector Connector;

        internal ImapConnectFlow(CancellationToken token, IProtocolLogger logger, ISslCertificateValidator validator, IImapDataConnector connector)
        {
            Token = token;
            Logger = logger;
            Validator = validator;
            Connector = connector;
        }

        public override Ply.Ply<ImapClient> Invoke(Unit unit)
        {
            // Cancellation is checked before the client is created, so a cancelled call allocates
            // nothing that needs disposal.
            Token.ThrowIfCancellationRequested();
            ImapClient client = new ImapClient(Logger);
            // The authenticate step runs inside tryWith, and the client is only returned after it
            // completes without error.
            return Ply.TplPrimitives.combine<ImapClient>(
                Ply.TplPrimitives.tryWith<Unit>(new ImapAuthenticateFlow(Token, Validator, Connector, client), new ImapFailureHandler(client)),
                new ImapClientResult(client));
        }
    }

    [Serializable]
    internal sealed partial class ImapConnectAwaiterState : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public TaskAwaiter<ImapClient> Awaiter;

        internal ImapConnectAwaiterState(TaskAwaiter<ImapClient> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed class ImapClientResult : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public ImapClient Client;

        internal ImapClientResult(ImapClient client)
        {
            Client = client;
        }

        public override Ply.Ply<ImapClient> Invoke(Unit unit)
        {
            return new Ply.Ply<ImapClient>(Client);
        }
    }

    [Serializable]
    internal sealed partial class ImapConnectStart : FSharpFunc<Unit, Ply.Ply<ImapClient>>
    {
        public CancellationToken Token;
        public ISslCertificateValidator Validator;
        public IImapDataConnector Connector;

        internal ImapConnectStart(CancellationToken token, ISslCertificateValidator validator, IImapDataConnector connector)
        {
            Token = token;
            Validator = validator;
            Connector = connector;
        }
    }

    [Serializable]
    internal sealed class CertificateValidationHandler
    {
        public ISslCertificateValidator Validator;

        public CertificateValidationHandler(ISslCertificateValidator validator)
        {
            Validator = validator;
        }

        internal bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return Validator.ServerCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);
        }
    }

    [Serializable]
    internal sealed partial class ImapEnableUtf8State : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public ImapClient Client;
        public TaskAwaiter<Unit> Awaiter;

        internal ImapEnableUtf8State(ImapClient client, TaskAwaiter<Unit> awaiter)
        {
            Client = client;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ImapDisconnectState : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public CancellationToken Token;
        public IImapDataConnector Connector;
        public ImapClient Client;
        public TaskAwaiter Awaiter;

        internal ImapDisconnectState(CancellationToken token, IImapDataConnector connector, ImapClient client, TaskAwaiter awaiter)
        {
            Token = token;
            Connector = connector;
            Client = client;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed class ImapFailureHandler : FSharpFunc<Exception, Ply.Ply<Unit>>
    {
        public ImapClient Client;

        internal ImapFailureHandler(ImapClient client)
        {
            Client = client;
        }

        public override Ply.Ply<Unit> Invoke(Exception exception)
        {
            // The client is disposed before rethrowing so a failed connect or authenticate never
            // leaks the socket; on success the same client is handed to the caller, who then owns
            // it.
            Client.Dispose();
            // ExceptionDispatchInfo rethrows the original exception with its stack trace intact;
            // the following return is never reached.
            ExceptionDispatchInfo.Capture(exception).Throw();
            return Ply.TplPrimitives.zero;
        }
    }

    [Serializable]
    internal sealed partial class ImapAuthenticateFlow : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public CancellationToken Token;
        public ISslCertificateValidator Validator;
        public IImapDataConnector Connector;
        public ImapClient Client;

        internal ImapAuthenticateFlow(CancellationToken token, ISslCertificateValidator validator, IImapDataConnector connector, ImapClient client)
        {
            Token = token;
            Validator = validator;
            Connector = connector;
            Client = client;
        }
    }
}

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class PivotHelper
{
    internal static Field[] PivotFields(EvaluationContext context, PivotAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        int rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        CancellationToken token = context.CancellationToken;

        FSharpOption<AggregationTypes.MetricAggregation> aggregation;
        if (action.UseAggregation)
        {
            AggregationTypes.MetricAggregation metric;
            switch (action.Aggregation)
            {
                case PivotAggregation.Sum:
                    metric = AggregationTypes.MetricAggregation.Sum;
                    break;
                case PivotAggregation.Count:
                    metric = AggregationTypes.MetricAggregation.Count;
                    break;
                case PivotAggregation.CountDistinct:
                    metric = AggregationTypes.MetricAggregation.CountDistinct;
                    break;
                case PivotAggregation.Min:
                    metric = AggregationTypes.MetricAggregation.Min;
                    break;
                case PivotAggregation.Max:
                    metric = AggregationTypes.MetricAggregation.Max;
                    break;
                case PivotAggregation.Any:
                    metric = AggregationTypes.MetricAggregation.Any;
                    break;
                case PivotAggregation.Avg:
                    metric = AggregationTypes.MetricAggregation.Avg;
                    break;
                // Any aggregation value not listed here fails the whole pivot instead of choosing
                // a default.
                default:
                    metric = Helper.systemfail<AggregationTypes.MetricAggregation>(StringLookup.LookupString(-1667707837));
                    break;
            }
            aggregation = FSharpOption<AggregationTypes.MetricAggregation>.Some(metric);
        }
        else
        {
            // A null option means no aggregation, leaving Pivoting to handle rows without
            // combining them.
            aggregation = null;
        }

        SortTypes.SortOrderEx columnOrder;
        switch (action.ColumnOrder)
        {
            case PivotColumnOrder.FirstMention:
                columnOrder = SortTypes.SortOrderEx.FirstMention;
                break;
            case PivotColumnOrder.Ascending:
                columnOrder = SortTypes.SortOrderEx.Ascending;
                break;
            // Every order other than FirstMention and Ascending falls through to Descending.
            default:
                columnOrder = SortTypes.SortOrderEx.Descending;
                break;
        }

        // The data and label columns are removed from the kept fields so they appear only through
        // the pivoted output.
        string[] pivotColumns = new string[] { action.DataColumnName, action.LabelsColumnName };
        // TrySelectField yields an option, so a missing data or label column name is passed on as
        // absent instead of failing here.
        Morph.FSContracts.PivotingConfig.PivotingConfig config = new Morph.FSContracts.PivotingConfig.PivotingConfig(
            aggregation,
            rowCount,
            DatasetModule.RemoveFields(pivotColumns, fields),
            DatasetModule.TrySelectField(action.DataColumnName, fields),
            DatasetModule.TrySelectField(action.LabelsColumnName, fields),
            FSharpOption<SortTypes.SortOrderEx>.Some(columnOrder),
            action.PreserveFormatting);

        var result = Pivoting.Execute(config, token);
        Field[] pivotedFields = result.Item4;
        Field[] keptFields = result.Item3;
        // A null pivot result is treated as an error rather than as zero new columns.
        if (pivotedFields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }

        Field[] newFields = new Field[pivotedFields.Length];
        for (int i = 0; i < newFields.Length; i++)
        {
            Field field = pivotedFields[i];
            // New fields take only name and column; the three nulls leave the remaining field
            // properties unset.
            newFields[i] = action.NewField(field.Name, field.Column, null, null, null);
        }
        // Pivoted columns come first, followed by the kept columns.
        return DatasetModule.AppendFields(newFields, keptFields);
    }
}
