/*
 * Builds a grouped, aggregated and sorted dataset from a chart action. calculate first collects
 * input columns through the lazy SelectedFields sequence, renaming each one: the category, then
 * every series, then the category's sort column when it sorts by a column aggregation. It groups
 * by the category name, aggregates each series and compresses the output columns in parallel. It
 * then orders the rows by a column chosen from the category's sort type and drops rows whose
 * category value has tag 0 or 1. Every name comes from localizeOption, which looks up a (chart
 * object, key string) pair in the action's column-name mapping; the small function classes bind
 * the mapping and that object so the lookup happens later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using M = Morph.CSContracts;
using R = Morph.DataServices;
using F = Morph.FSContracts;
using C1 = Morph.CSContracts.Charting;

namespace Morph.Engine
{
    /// <summary>
    /// Static helpers and the function objects they build; calculate is the one that drives the
    /// rest, reaching the others directly or through SelectedFields.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class Chart
    {
        /// <summary>
        /// Converts a series aggregation into the aggregation kind that AggregateColumn takes. Only
        /// Sum, Count and Average are handled; any other value throws, which aborts calculate for a
        /// chart whose series uses it.
        /// </summary>
        internal static M.Aggregation matchAggregation(M.SeriesAggregation a)
        {
            switch (a)
            {
                case M.SeriesAggregation.Sum:
                    return M.Aggregation.Sum;
                case M.SeriesAggregation.Count:
                    return M.Aggregation.Count;
                case M.SeriesAggregation.Average:
                    return M.Aggregation.Average;
                default:
                    throw new Exception(Strings.Get(-1589518663));
            }
        }
        /// <summary>
        /// Finds the field called name and returns a new field carrying columnName with the found
        /// field's Column and MetaColumn, so the column is handed on under its mapped name.
        /// </summary>
        internal static F.Field select(F.Field[] fields, string name, string columnName)
        {
            try
            {
                F.Field field = R.DatasetModule.SelectField(name, fields);
                return new F.Field(columnName, field.Column, field.MetaColumn);
            }
            catch (Exception)
            {
                // Any lookup failure is replaced by an exception whose message is formatted with
                // the requested name; the original exception is not carried along.
                string error = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(Strings.Get(-1589518685))).Invoke(name);
                throw new Exception(error);
            }
        }
        /// <summary>
        /// Returns a function that, given a key string, reads mapping[(o, key)]; nothing is looked
        /// up until that function is invoked, so a missing entry only throws at the point the name
        /// is needed.
        /// </summary>
        internal static FSharpFunc<string, string> localizeOption(Dictionary<Tuple<object, string>, string> mapping, object o)
        {
            return new localizeOption_(mapping, o);
        }
        /// <summary>
        /// Reads the input fields from the second item of the action's Properties and takes every
        /// output column name from ColumnNameMapping, so any name the chart needs must be present
        /// there or localizeOption throws mid-calculation.
        /// </summary>
        [CompilationArgumentCounts(new int[]{ 1, 1 })]
        internal static F.Field[] calculate(EvaluationContext context, M.Actions.ChartAction aggregateChart)
        {
            var item = ((M.Actions.ActionBase)aggregateChart).Properties;
            F.Field[] inputFields = item.Item2;
            CancellationToken token = context.CancellationToken;
            M.Chart mchart = aggregateChart.Chart;
                Dictionary<Tuple<object,string>,string> mapping = aggregateChart.ColumnNameMapping;
                // Only the first category drives renaming, grouping, sorting and row filtering.
                var category = (C1.Category)mchart.Categories[0];
            // SelectedFields starts in state 0 with no enumerator and no current field;
            // enumerating it yields category, each series in chart order, then the sort column
            // only for column-aggregation sorting.
            F.Dataset textTable = new F.Dataset((IEnumerable<F.Field>)new SelectedFields(inputFields, mchart, mapping, category, null, 0, null));
            // The single group-by name is the category looked up with the same key that
            // CategoryFieldName uses when SelectedFields renames the category column, so Execute
            // groups on exactly that column.
            FSharpList<string> items = FSharpList<string>.Cons(FSharpFunc<C1.Category, string>.InvokeFast<string>(new GroupColumnName(mapping), category, Strings.Get(-1589518386)), FSharpList<string>.Empty);
            C1.SeriesCollection series = mchart.Series;
            // Each series becomes an aggregate column named by the same (series, key) lookup that
            // SeriesFieldName uses for the renamed input column, with its aggregation converted by
            // matchAggregation; the mapping is lazy.
            IEnumerable<M.Actions.AggregateColumn> enumerable = SeqModule.Map<C1.Series, M.Actions.AggregateColumn>(new SeriesAggregateColumn(mapping), (IEnumerable<C1.Series>)series);
            FSharpList<M.Actions.AggregateColumn> fsList;
            IEnumerable<M.Actions.AggregateColumn> collection;
            // Sorting by a column aggregation also needs that aggregate computed, so its column is
            // put ahead of the series aggregates; other sort types aggregate only the series.
            switch (category.SortType)
            {
                case M.CategorySortType.ColumnAggregation:
                        // Named by the (category, key) lookup that SortFieldName uses to rename
                        // the sort input column, aggregated with the category's
                        // SortColumnAggregation.
                        fsList = FSharpList<M.Actions.AggregateColumn>.Cons(new M.Actions.AggregateColumn(FSharpFunc<C1.Category, string>.InvokeFast<string>(new SortAggregateName(mapping), category, Strings.Get(-1589518766)), category.SortColumnAggregation), FSharpList<M.Actions.AggregateColumn>.Empty);
                    collection = SeqModule.Append<M.Actions.AggregateColumn>(fsList, enumerable);
                    break;
                default:
                    collection = enumerable;
                    break;
            }
            M.Actions.AggregateColumnCollection aggregateColumns = new M.Actions.AggregateColumnCollection(collection);
            FSharpFunc<F.Field, F.Field> clo1 = new CompressField(token);
            IEnumerable<string> elements = items;
            // Passed to Execute as the per-format field function; it ignores the format and
            // returns each field unchanged.
            FSharpFunc<F.ColumnFormat, FSharpFunc<F.Field, F.Field>> clo2 = new KeepField();
            R.Aggregate.AggregateColumn[] columns = Aggregate.aggregateAs(aggregateColumns);
            // Execute groups textTable by the names in elements and aggregates columns; only the
            // second item of its result, the output fields, is used. Each output field then has
            // its Column compressed in parallel, one field per task.
            F.Field[] groupedFields = ArrayModule.Parallel.Map<F.Field, F.Field>(clo1, R.Aggregate.Execute(textTable, columns, elements, token, clo2).Item2);
            string dimensionColumnName;
            // Picks the column the rows are ordered by. Value sorts by the category's own grouped
            // column, looked up with the group key; Series and ColumnAggregation both look the
            // category up with the sort key. Any other sort type stops via systemfail.
            switch (category.SortType)
            {
                case M.CategorySortType.Value:
                        dimensionColumnName = FSharpFunc<C1.Category, string>.InvokeFast<string>(new ValueSortName(mapping), category, Strings.Get(-1589518386));
                    break;
                case M.CategorySortType.Series:
                        dimensionColumnName = FSharpFunc<C1.Category, string>.InvokeFast<string>(new SeriesSortName(mapping), category, Strings.Get(-1589518766));
                    break;
                case M.CategorySortType.ColumnAggregation:
                        dimensionColumnName = FSharpFunc<C1.Category, string>.InvokeFast<string>(new AggregationSortName(mapping), category, Strings.Get(-1589518766));
                    break;
                default:
                    dimensionColumnName = F.Helper.systemfail<string>(Strings.Get(-1589518594));
                    break;
            }
            string dimensionColumnName1 = dimensionColumnName;
            // One sort column, in the category's SortOrder, resolved by toSortFields against the
            // grouped output fields.
            R.Sorting.SortField[] sortMeasures = Sort.toSortFields(groupedFields, (IEnumerable<M.Actions.SortColumn>)new M.Actions.SortColumn[] { new M.Actions.SortColumn(dimensionColumnName1, category.SortOrder) });
            int[] sortedIndices;
            // An empty set of sort fields keeps the grouped row order as an identity vector. For
            // example, three grouped rows give [0, 1, 2]. The length comes from the first grouped
            // field, so at least one grouped field must exist here.
            if (sortMeasures != null && sortMeasures.Length == 0)
            {
                int arrayLength = groupedFields[0].Column.Length;
                // A negative length raises ArgumentException with the formatted non-negative
                // message before anything is allocated.
                if (arrayLength < 0)
                {
                    object[] arguments = new object[]{LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, Strings.Get(-1589518630), arrayLength};
                    string msg = string.Format(Strings.Get(-1589518634), arguments);
                    throw new ArgumentException(msg, Strings.Get(-1589518630));
                }
                int[] xs = new int[arrayLength];
                for (int i = 0; i < xs.Length; i = (i + 1)) {
                    xs[i] = i;
                }
                sortedIndices = xs;
            }
            else
            {
                // Returns row positions in sorted order, for example [2, 0, 1] when row 2 sorts
                // first; the token lets a long sort be cancelled.
                sortedIndices = R.Sorting.GetSortVector(token, sortMeasures);
            }
            int[] vec = sortedIndices;
            F.Field dimensionField;
            try
            {
                // The dimension is the category's grouped column, found by the group key rather
                // than by dimensionColumnName1, so it holds category values even when rows are
                // sorted by a series or aggregate.
                dimensionField = R.DatasetModule.SelectField(FSharpFunc<C1.Category, string>.InvokeFast<string>(new DimensionName(mapping), category, Strings.Get(-1589518386)), groupedFields);
            }
            catch (Exception)
            {
                // The failure message is formatted with dimensionColumnName1.
                string error = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(Strings.Get(-1589519046))).Invoke(dimensionColumnName1);
                throw new Exception(error);
            }
            F.Field dim = dimensionField;
            // Choose keeps the sorted order but drops rows whose category value has tag 0 or 1.
            // For example, vec [2, 0, 1] with tag 1 at row 0 becomes [2, 1]. Build then assembles
            // the grouped fields in that row order.
            return R.DatasetModule.Build(token,
                    ArrayModule.Choose<int, int>(new get_positions_(dim), vec),
                    groupedFields);
        }
        /// <summary>
        /// Row filter for Choose, bound to the dimension field; it maps a row position to Some
        /// position to keep it or to null (None) to drop it.
        /// </summary>
        [Serializable]
        internal sealed class get_positions_ : FSharpFunc<int, FSharpOption<int>>
        {
            public F.Field dimension;
                    [DebuggerNonUserCode]
            internal get_positions_(F.Field dimension)
            {
                        this.dimension = dimension;
            }
            public override FSharpOption<int> Invoke(int i)
            {
                // Tags 0 and 1 drop the row; every other tag keeps its position unchanged.
                switch (this.dimension[i].Tag)
                {
                    case 0:
                    case 1:
                        return null;
                    default:
                        return FSharpOption<int>.Some(i);
                }
            }
        }
        /// <summary>
        /// Turns one series into an aggregate column, using the mapping to name it and
        /// matchAggregation for its aggregation kind.
        /// </summary>
        [Serializable]
        internal sealed class SeriesAggregateColumn : FSharpFunc<C1.Series, M.Actions.AggregateColumn>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal SeriesAggregateColumn(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override M.Actions.AggregateColumn Invoke(C1.Series s)
            {
                // The name key passed here is the one SeriesFieldName also uses, so the aggregate
                // name equals the renamed series input column.
                return new M.Actions.AggregateColumn(FSharpFunc<C1.Series, string>.InvokeFast<string>(new SeriesAggregateName(this.mapping), s, Strings.Get(-1589518386)), Chart.matchAggregation(s.Aggregation));
            }
        }
        /// <summary>
        /// Curried series-name lookup: applying a series yields a function from key string to
        /// mapped name.
        /// </summary>
        [Serializable]
        internal sealed class SeriesAggregateName : FSharpFunc<C1.Series, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal SeriesAggregateName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Series s)
            {
                FSharpFunc<string, string> func = Chart.localizeOption(this.mapping, s);
                return new SeriesAggregateNameApply(func);
            }
        }
        /// <summary>
        /// Holds the key-to-name function for one series and forwards each key to it.
        /// </summary>
        [Serializable]
        internal sealed class SeriesAggregateNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal SeriesAggregateNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup of the sort aggregate's name for a category, used only for
        /// column-aggregation sorting.
        /// </summary>
        [Serializable]
        internal sealed class SortAggregateName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal SortAggregateName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> func = Chart.localizeOption(this.mapping, a);
                return new SortAggregateNameApply(func);
            }
        }
        /// <summary>
        /// Forwards a key to the name function bound to one category.
        /// </summary>
        [Serializable]
        internal sealed class SortAggregateNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal SortAggregateNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Identity over fields taking two arguments in one call; the format argument is unused.
        /// </summary>
        [Serializable]
        internal sealed class KeepField : OptimizedClosures.FSharpFunc<F.ColumnFormat, F.Field, F.Field>
        {
                    [DebuggerNonUserCode]
            internal KeepField()
            {
            }
            public override F.Field Invoke(F.ColumnFormat f, F.Field c)
            {
                return c;
            }
        }
        /// <summary>
        /// Compresses a field's column in place and returns the same field object; the stored token
        /// is passed on to the compression.
        /// </summary>
        [Serializable]
        internal sealed class CompressField : FSharpFunc<F.Field, F.Field>
        {
            public CancellationToken token;
                    [DebuggerNonUserCode]
            internal CompressField(CancellationToken token)
            {
                        this.token = token;
            }
            public override F.Field Invoke(F.Field m)
            {
                // Overwrites Column on the incoming field, so the caller's array holds compressed
                // fields afterwards.
                m.Column = F.Compression.compressColumn(false, this.token, m.Column);
                return m;
            }
        }
        /// <summary>
        /// Curried lookup of the category's dimension name in the grouped output; calculate applies
        /// it with the group key.
        /// </summary>
        [Serializable]
        internal sealed class DimensionName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal DimensionName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new DimensionNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the dimension-name function bound to one category.
        /// </summary>
        [Serializable]
        internal sealed class DimensionNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal DimensionNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup of the group-by column name for a category, applied with the same key as
        /// DimensionName and CategoryFieldName.
        /// </summary>
        [Serializable]
        internal sealed class GroupColumnName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal GroupColumnName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new GroupColumnNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the group-name function bound to one category.
        /// </summary>
        [Serializable]
        internal sealed class GroupColumnNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal GroupColumnNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// The single place where a name is read from the mapping; the object is fixed at
        /// construction and the key arrives at call time.
        /// </summary>
        [Serializable]
        internal sealed class localizeOption_ : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Dictionary<Tuple<object, string>, string> mapping;
            public object o;
                    [DebuggerNonUserCode]
            internal localizeOption_(Dictionary<Tuple<object, string>, string> mapping, object o)
            {
                        this.mapping = mapping;
                        this.o = o;
            }
            /// <summary>
            /// Any exception from the lookup, such as a missing (object, key) pair, becomes an
            /// exception naming the column involved. A category is checked first, then a series;
            /// any other object gives a message without a column name.
            /// </summary>
            public override string Invoke(string columnName)
            {
                string msg1;
                try
                {
                    msg1 = this.mapping[new Tuple<object, string>(this.o, columnName)];
                }
                catch (Exception)
                {
                    C1.Category ca = (this.o as C1.Category);
                    if (ca != null)
                    {
                        C1.Category c = ca;
                        string msg = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(Strings.Get(-1589518799))).Invoke(c.ColumnName);
                        throw new Exception(msg);
                    }
                    C1.Series se = (this.o as C1.Series);
                    if (se != null)
                    {
                        C1.Series s = se;
                        string msg = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(Strings.Get(-1589518818))).Invoke(s.ColumnName);
                        throw new Exception(msg);
                    }
                    throw new Exception(Strings.Get(-1589518723));
                }
                string result = msg1;
                return result;
            }
        }
        /// <summary>
        /// Lazy sequence of renamed input fields driven by pc. State 0 yields the category; 1 opens
        /// the series enumerator; 3 resumes it; 4 ends after the sort field; 5 is finished.
        /// GenerateNext returns 1 with current set for each item and 0 at the end.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class SelectedFields : GeneratedSequenceBase<F.Field>
        {
            /// <summary>
            /// Fields captured from calculate; they are copied into every fresh enumerator.
            /// </summary>
            public F.Field[] inputFields;
                public M.Chart chart;
                public Dictionary<Tuple<object, string>, string> mapping;
                public C1.Category category;
                    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<C1.Series> enum_;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public F.Field current;
                    public SelectedFields(F.Field[] inputFields, M.Chart chart, Dictionary<Tuple<object, string>, string> mapping, C1.Category category, IEnumerator<C1.Series> enum_, int pc, F.Field current)
                    {
                        this.inputFields = inputFields;
                        this.chart = chart;
                        this.mapping = mapping;
                        this.category = category;
                        this.enum_ = enum_;
                        this.pc = pc;
                        this.current = current;
                    }
            /// <summary>
            /// Each call yields at most one field and records in pc where to resume on the next
            /// call.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<F.Field> next)
            {
                bool moveNext;
                switch (this.pc)
                {
                    // Opens the series enumerator after the category has been yielded, then falls
                    // through to advance it within this same call.
                    case 1:
                        this.enum_ = ((IEnumerable<C1.Series>)this.chart.Series).GetEnumerator();
                        this.pc = 2;
                        moveNext = true;
                        break;
                    // Resuming in state 2 does not advance the enumerator; control goes straight
                    // to disposal and the optional sort field.
                    case 2:
                        moveNext = false;
                        break;
                    // After a series has been yielded, advance to the next one.
                    case 3:
                        moveNext = true;
                        break;
                    // The sort field was the last item, so the sequence ends.
                    case 4:
                        this.pc = 5;
                        this.current = null;
                        return 0;
                    case 5:
                        this.current = null;
                        return 0;
                    // First call: yield the category column, renamed with the (category, group
                    // key) lookup.
                    default:
                        this.pc = 1;
                        this.current = Chart.select(this.inputFields, this.category.ColumnName, FSharpFunc<C1.Category, string>.InvokeFast<string>(new CategoryFieldName(this.mapping), this.category, Strings.Get(-1589518386)));
                        return 1;
                }
                // Each series is yielded in chart order under its mapped name, and pc 3 makes the
                // next call move to the following series.
                if (moveNext && this.enum_.MoveNext())
                {
                    C1.Series b = this.enum_.Current;
                    this.pc = 3;
                    this.current = Chart.select(this.inputFields, b.ColumnName, FSharpFunc<C1.Series, string>.InvokeFast<string>(new SeriesFieldName(this.mapping), b, Strings.Get(-1589518386)));
                    return 1;
                }
                // Series are exhausted: the enumerator is disposed and dropped before any further
                // item is produced.
                this.pc = 5;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<C1.Series>>(this.enum_);
                this.enum_ = null;
                // The sort input column is needed only when the category sorts by a column
                // aggregation, because only then is an aggregate computed from it.
                if (this.category.SortType == M.CategorySortType.ColumnAggregation)
                {
                    this.pc = 4;
                    this.current = Chart.select(this.inputFields, this.category.SortColumnName, FSharpFunc<C1.Category, string>.InvokeFast<string>(new SortFieldName(this.mapping), this.category, Strings.Get(-1589518766)));
                    return 1;
                }
                // Without a sort column the sequence ends right after the last series.
                this.pc = 5;
                this.current = null;
                return 0;
            }
            /// <summary>
            /// Disposes the series enumerator if enumeration stopped part-way, then marks the
            /// sequence finished.
            /// </summary>
            public override void Close()
            {
                Exception e = null;
                // pc is set to 5 before Dispose is called, so the loop runs once even if Dispose
                // throws; that exception is kept and rethrown after the loop.
                while (this.pc != 5)
                {
                    try
                    {
                        if (this.pc == 2 || this.pc == 3)
                        {
                            this.pc = 5;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<C1.Series>>(this.enum_);
                        }
                        this.pc = 5;
                        this.current = null;
                    }
                    catch (Exception exn)
                    {
                        e = exn;
                    }
                }
                if (e != null)
                {
                    throw e;
                }
            }
            /// <summary>
            /// True only while the series enumerator is open (pc 2 or 3), which is when Close has
            /// something to dispose.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (this.pc)
                    {
                        case 2:
                        case 3:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            /// <summary>
            /// The field yielded by the latest GenerateNext that returned 1; null once the sequence
            /// has finished.
            /// </summary>
            [DebuggerNonUserCode]
            public override F.Field LastGenerated
            {
                get
                {
                    return this.current;
                }
            }
            /// <summary>
            /// Each enumeration restarts from state 0 with the same inputs, so the category column
            /// comes first again.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<F.Field> GetFreshEnumerator()
            {
                return new SelectedFields(this.inputFields, this.chart, this.mapping, this.category, null, 0, null);
            }
        }
        /// <summary>
        /// Curried lookup of the category's renamed input column name, applied in SelectedFields
        /// with the group key.
        /// </summary>
        [Serializable]
        internal sealed class CategoryFieldName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal CategoryFieldName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new CategoryFieldNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the category field-name function.
        /// </summary>
        [Serializable]
        internal sealed class CategoryFieldNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal CategoryFieldNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup of a series' renamed input column name, applied with the same key as
        /// SeriesAggregateName.
        /// </summary>
        [Serializable]
        internal sealed class SeriesFieldName : FSharpFunc<C1.Series, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal SeriesFieldName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Series a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new SeriesFieldNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the series field-name function.
        /// </summary>
        [Serializable]
        internal sealed class SeriesFieldNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal SeriesFieldNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup of the renamed sort input column, applied with the sort key also used by
        /// SortAggregateName.
        /// </summary>
        [Serializable]
        internal sealed class SortFieldName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal SortFieldName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new SortFieldNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the sort field-name function.
        /// </summary>
        [Serializable]
        internal sealed class SortFieldNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal SortFieldNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup used for Value sorting; calculate applies it with the group key, so rows
        /// order by the category column itself.
        /// </summary>
        [Serializable]
        internal sealed class ValueSortName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal ValueSortName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new ValueSortNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the value-sort name function.
        /// </summary>
        [Serializable]
        internal sealed class ValueSortNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal ValueSortNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup used for Series sorting, applied with the sort key.
        /// </summary>
        [Serializable]
        internal sealed class SeriesSortName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal SeriesSortName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new SeriesSortNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the series-sort name function.
        /// </summary>
        [Serializable]
        internal sealed class SeriesSortNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal SeriesSortNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
        /// <summary>
        /// Curried lookup used for ColumnAggregation sorting. It is applied with the sort key, so
        /// it names the aggregate built from SortColumnAggregation.
        /// </summary>
        [Serializable]
        internal sealed class AggregationSortName : FSharpFunc<C1.Category, FSharpFunc<string, string>>
        {
            public Dictionary<Tuple<object, string>, string> mapping;
                    [DebuggerNonUserCode]
            internal AggregationSortName(Dictionary<Tuple<object, string>, string> mapping)
            {
                        this.mapping = mapping;
            }
            public override FSharpFunc<string, string> Invoke(C1.Category a)
            {
                FSharpFunc<string, string> clo1 = Chart.localizeOption(this.mapping, a);
                return new AggregationSortNameApply(clo1);
            }
        }
        /// <summary>
        /// Forwards a key to the aggregation-sort name function.
        /// </summary>
        [Serializable]
        internal sealed class AggregationSortNameApply : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo1;
                    [DebuggerNonUserCode]
            internal AggregationSortNameApply(FSharpFunc<string, string> Clo1)
            {
                        this.clo1 = Clo1;
            }
            public override string Invoke(string a)
            {
                return this.clo1.Invoke(a);
            }
        }
    }
}
