using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// Each facet subclass turns its stored choices into an ordered array of actions, and the
    /// actions are meant to be applied in that order.
    /// </summary>
    public abstract class FacetToActionsConverter
    {
        /// <summary>
        /// Converts to actions
        /// </summary>
        /// <returns></returns>
        public abstract ActionBase[] ToActions();


        /// <summary>
        /// Expression for numerical thresholds
        /// </summary>
        public class Thresholds : SingleColumnAction
        {
            private List<(decimal lowerBound, decimal upperBound)> _sortedRegions;
            private bool _includeNaNs;
            private bool _lowerInc;
            private string _lowOperator;
            private string _hiOperator;

            /// <summary>
            /// Constructor for thresholds facet with singe column context.
            /// </summary>
            /// <param name="columnName"></param>
            /// <param name="includeNaNs"></param>
            /// <param name="lowerInc"></param>
            /// <param name="sortedRegions"></param>
            public Thresholds(string columnName, bool includeNaNs, bool lowerInc, List<(decimal lowerBound, decimal upperBound)> sortedRegions) : base(columnName)
            {
                _lowerInc = lowerInc;

                // The two operator strings swap roles with lowerInc, so the lower and upper
                // comparisons of a region always use different members of the pair.
                _lowOperator = lowerInc ? dw.alr(14702081) : dw.alr(14702137);
                _hiOperator = lowerInc ? dw.alr(14702137) : dw.alr(14702081);


                _sortedRegions = sortedRegions;
                _includeNaNs = includeNaNs;
            }

            /// <summary>
            /// Lower bounds must not decrease, upper bounds must not decrease, and every region
            /// from the second on must have upper &gt; lower. A list of zero or one region always
            /// passes. For example, (0,5),(3,8) passes, but (0,5),(3,4) fails because the upper
            /// bound drops.
            /// </summary>
            private bool TestStability(List<(decimal lower, decimal upper)> regions)
            {
                for (var i = 1; i < regions.Count; ++i)
                {
                    if (regions[i - 1].lower > regions[i].lower) return false;
                    if (regions[i - 1].upper > regions[i].upper) return false;
                    if (regions[i].upper <= regions[i].lower) return false;
                }

                return true;
            }

            private ActionBase ToActionWithSortedRegions()
            {
                var col = ReferencedColumn;
                List<string> outConditions = new();
                if (_includeNaNs) outConditions.Add(dw.alr(14939858) + col + dw.alr(14939812));
                // This check runs before any region is turned into a condition, so an unsorted
                // list throws instead of producing a partial filter.
                if (!TestStability(_sortedRegions)) throw new ArgumentOutOfRangeException(nameof(_sortedRegions), "Non-stable region order");
                foreach (var reg in _sortedRegions)
                {
                    var lower = reg.lowerBound;
                    var upper = reg.upperBound;

                    // decimal.MinValue and decimal.MaxValue stand for an open end. That bound is
                    // left out, and only the other comparison is written for the region.
                    var isNegInf = lower == decimal.MinValue;
                    var isPosInf = upper == decimal.MaxValue;

                    // The invariant culture keeps '.' as the decimal separator whatever the thread
                    // culture is, so 1.5 is written as "1.5" and never as "1,5".
                    var lowerAsString = lower.ToString(CultureInfo.InvariantCulture);
                    var upperAsString = upper.ToString(CultureInfo.InvariantCulture);

                    if (isNegInf)
                    {
                        // This choice matches _hiOperator, so an open-below region compares its
                        // upper bound the same way a bounded region does.
                        var hiOp = _lowerInc ? dw.alr(14702137) : dw.alr(14702081);
                        Add($"{dw.alr(14940006)}{col}{dw.alr(14940026)}{col}{dw.alr(14939974)}{hiOp}{dw.alr(14774246)}{upperAsString}{dw.alr(14939983)}");
                        continue;
                    }

                    if (isPosInf)
                    {
                        // This choice matches _lowOperator, so an open-above region compares its
                        // lower bound the same way a bounded region does.
                        var lowOp = _lowerInc ? dw.alr(14702081) : dw.alr(14702137);
                        Add($"{dw.alr(14940006)}{col}{dw.alr(14940064)}{lowerAsString}{dw.alr(14774246)}{lowOp}{dw.alr(14940075)}{col}{dw.alr(14940084)}");
                        continue;
                    }

                    // _lowerInc may be true or false
                    Add($"{dw.alr(14940006)}{col}{dw.alr(14940064)}{lowerAsString}{dw.alr(14774246)}{_lowOperator}{dw.alr(14940075)}{col}{dw.alr(14940038)}{col}{dw.alr(14939974)}{_hiOperator}{dw.alr(14774246)}{upperAsString}{dw.alr(14939983)}");
                }

                // The conditions are OR-ed, one per line. With no NaN condition and no regions the
                // list is empty, and the literal "false" is used so that no row is kept.
                var strCondition = string.Join(Environment.NewLine + " or ", outConditions);
                return new ExpressionFilterAction(string.IsNullOrEmpty(strCondition) ? "false" : strCondition);

                void Add(string condition)
                {
                    outConditions.Add(condition);
                }
            }


            /// <summary>
            /// Converts to actions
            /// </summary>
            /// <returns></returns>
            public override ActionBase[] ToActions()
            {
                return [ToActionWithSortedRegions()];
            }
        }


        /// <summary>
        /// Creates a regex column and then keeps or removes entries depending on whether they match/not match
        /// </summary>
        public class RegExpression : SingleColumnAction
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="origColName"></param>
            /// <param name="allColumnNames"></param>
            /// <param name="pattern"></param>
            /// <param name="options"></param>
            /// <param name="caseInsens"></param>
            public RegExpression(string origColName, IEnumerable<string> allColumnNames, string pattern, RegexSelection options, bool caseInsens) : base(origColName)
            {
                Pattern = pattern;
                IsCaseInsensitive = caseInsens;
                Options = options;

                // I hoe, that when this clone is created, the matching column does not exists yet.
                // e.g., we call RegexFilter similar to the other actions (where the column will exist even if the new is removed)
                // Notice, this is passed a clone of the state when consutrucing the data set operation, and so 
                // and so sanitizing here is still OK.
                var baseName = origColName + "_matching";
                // The helper column name is fixed once here from the column names known at
                // construction. The regex action, the filter and the removal all use this same
                // name.
                MatchColumn = MorphUtil.SanitizeColumnName(baseName, allColumnNames);
            }

            /// <summary>
            /// Matching column
            /// </summary>
            public string MatchColumn { get; set; }
            /// <summary>
            /// Matching options
            /// </summary>
            public RegexSelection Options { get; set; }
            /// <summary>
            /// Mathing is case insensite-
            /// </summary>
            public bool IsCaseInsensitive { get; set; }
            /// <summary>
            /// The matching pattern.
            /// </summary>
            public string Pattern { get; set; }


            private ActionBase ToRegex()
            {
                // With MakeEmpty, cells that do not match get an empty value in the helper column
                // instead of failing, so every row has a value the filter can test.
                return new RegExpAction()
                {
                    ColumnName = ReferencedColumn,
                    RegExp = new TypifiedText(Pattern, TypifiedTextType.Text),
                    IsCaseInsensitive = IsCaseInsensitive,
                    ValueNotFoundOption = NoMatchOption.MakeEmpty,
                    NewColumnName = MatchColumn,
                };
            }

            /// <summary>
            /// The keep branch tests only the helper column. The remove branch refers to both the
            /// helper column and the original column.
            /// </summary>
            private ActionBase ToKeepOrRemoveExpression(bool toKeep)
            {
                var resColumn = MatchColumn;
                var origColumn = ReferencedColumn;

                // remove rows depending on whether the regex matched or not
                string keepOrRemove = toKeep
                    ? dw.alr(14939821) + resColumn + dw.alr(14939812)                                                       // keep all matching
                    : $"{dw.alr(14939774)}{resColumn}{dw.alr(14939726)}{origColumn}{dw.alr(14939812)}";            // remove all matching

                return new ExpressionFilterAction($"{keepOrRemove}");
            }

            /// <summary>
            /// Dropping the helper column restores the column set the user started with.
            /// </summary>
            private ActionBase ToRemoveMatchColumnAction()
            {
                return new KeepRemoveColumnsAction(KeepRemoveColumnsMode.Remove)
                {
                    ColumnNames = new StringCollection([MatchColumn]),
                };
            }

            /// <summary>
            /// The non-text case tests the original column directly, so no helper column is created
            /// or removed.
            /// </summary>
            private ActionBase ToKeepNonTextAction()
            {
                var origColumn = ReferencedColumn;
                // keep rows whose value is not text
                return new ExpressionFilterAction(dw.alr(14939777) + origColumn + dw.alr(14939812));
            }

            /// <summary>
            /// Converts to actions.
            /// 
            /// There are three cases, which are implemented differnetly:
            /// 
            /// (1) If the selection is for 'Matched' cells:
            ///     1.1   create the matching column
            ///     1.2   filter rows by the matching column
            ///     1.3   remove the matching column
            /// 
            /// (2) If the selection is for 'unMatched' cells:
            ///     2.1   create the matching column
            ///     2.2   filter rows by ~the matching column
            ///     2.3   remove the matching column
            /// 
            /// (3) If the selection is for 'nonText' cells:
            ///     3.1   filter rows by value is not text
            /// </summary>
            /// <returns></returns>
            public override ActionBase[] ToActions()
            {
                // Order matters here: the helper column must exist before the filter refers to it,
                // and it is removed only after filtering. An unrecognized option yields no
                // actions, which leaves the data unchanged.
                return Options switch
                {
                    RegexSelection.Matched => [ToRegex(), ToKeepOrRemoveExpression(true), ToRemoveMatchColumnAction()],
                    RegexSelection.NotMatched => [ToRegex(), ToKeepOrRemoveExpression(false), ToRemoveMatchColumnAction()],
                    RegexSelection.NotText => [ToKeepNonTextAction()],
                    _ => Array.Empty<ActionBase>(),
                };
            }

        }

        /// <summary>
        /// Triggers filter kind operations on a single column.
        ///  
        ///    The filtering will run without createion of new columns (no matching_column required).
        ///    The ActionBase[] is a singleton list with the expressio nthis is
        /// </summary>
        public class Profiler : SingleColumnAction
        {
            /// <summary>Constructor for a single column</summary>
            /// <param name="columnName"></param>
            /// <param name="opt"></param>
            /// 
            public Profiler(string columnName, ProfilerFacetOptions opt) : base(columnName)
            {
                Options = opt;
            }

            private ProfilerFacetOptions _options;
            /// <summary>
            /// These templates, like the ones fetched inline below, take the column name as format
            /// argument 0 through Add.
            /// </summary>
            private static readonly string ExprFmtPointOrEarlier = dw.alr(14939021);

            private static readonly string ExprFmtPointOrLater = dw.alr(14939195);


            public ProfilerFacetOptions Options
            {
                get => _options;
                set => _options = value;
            }

            /// <summary>
            /// When neither text nor numbers asks for a sub-category, a plain by-type filter is
            /// enough. Otherwise one expression is built per selected category.
            /// </summary>
            private ActionBase ToExpressionFilter()
            {
                // if no text or number sub-category is in use, filtering by type is sufficient
                if ((Options.TextMode == ProfilerFacetOptions.TextCategory.None || !Options.Text) && (Options.NumbersMode == ProfilerFacetOptions.NumberCategory.None || !Options.Numbers))
                {
                    // Selecting nothing is treated like selecting everything. In both cases all
                    // five type flags are set and every row is kept.
                    var optAll = Options.AllSelected || Options.NoneSelected;
                    return new FilterByTypeAction
                    {
                        ColumnNames = new StringCollection(this.ReferencedColumn),
                        FilterAllColumns = false,
                        RemoveSelectedValues = false,
                        // keeps the row if any of the cases are selected
                        FilterNumber = Options.Numbers || optAll,
                        FilterBoolean = Options.Booleans || optAll,
                        FilterEmpty = Options.Nulls || optAll,
                        FilterError = Options.Errors || optAll,
                        FilterText = Options.Text || optAll,
                    };
                }


                var col = this.ReferencedColumn;
                List<string> expressions = new();

                // Each selected category adds one alternative, in this order: nulls, booleans,
                // errors, text, numbers.
                if (Options.Nulls) Add(dw.alr(14939306));
                if (Options.Booleans) Add(dw.alr(14939287));
                if (Options.Errors) Add(dw.alr(14939374));

                // A text mode of None keeps all text when Text is set, as the by-type filter does.
                if (Options.Text)
                    switch (Options.TextMode)
                    {
                        case ProfilerFacetOptions.TextCategory.None:
                        case ProfilerFacetOptions.TextCategory.All:
                            Add(dw.alr(14939331));
                            break;

                        case ProfilerFacetOptions.TextCategory.Empty:
                            Add(dw.alr(14939351));
                            break;

                        case ProfilerFacetOptions.TextCategory.NonEmpty:
                            Add(dw.alr(14939400));
                            break;
                    }

                // A numbers mode of None keeps all numbers when Numbers is set, as the by-type filter does.
                if (Options.Numbers)
                    switch (Options.NumbersMode)
                    {
                        case ProfilerFacetOptions.NumberCategory.None:
                        case ProfilerFacetOptions.NumberCategory.All:
                            Add(dw.alr(14939513));
                            break;

                        case ProfilerFacetOptions.NumberCategory.Integer:
                            Add(dw.alr(14939471));
                            break;

                        case ProfilerFacetOptions.NumberCategory.NonInteger:
                            Add(dw.alr(14939531));
                            break;

                        case ProfilerFacetOptions.NumberCategory.PositiveOrZero:
                            Add(dw.alr(14939592));
                            break;

                        case ProfilerFacetOptions.NumberCategory.Negative:
                            Add(dw.alr(14939703));
                            break;

                        case ProfilerFacetOptions.NumberCategory.Date:
                            Add(ExprFmtPointOrEarlier);
                            break;

                        case ProfilerFacetOptions.NumberCategory.DateWithTime:
                            Add(ExprFmtPointOrLater);
                            break;
                    }

                // The alternatives are joined with a fixed separator placed on a new line for each
                // one.
                return new ExpressionFilterAction(string.Join(Environment.NewLine + dw.alr(14939749), expressions));

                // Every template is formatted with the referenced column name as argument 0.
                void Add(string fmt)
                {
                    expressions.Add(string.Format(fmt, col));
                }
            }

            public override ActionBase[] ToActions()
            {
                return [ToExpressionFilter()];
            }
        }


        /// <summary>
        /// An action base class for facets that require a single column on which they create
        /// an expression and add it to an internally held list.
        /// </summary>
        public abstract class SingleColumnAction : FacetToActionsConverter
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="columnName"></param>
            public SingleColumnAction(string columnName)
            {
                // The column is captured once at construction. There is no public setter, so
                // ReferencedColumn stays the same for the lifetime of the converter.
                SetContextColumn(columnName);
            }

            private string _refColumn;

            /// <summary>
            /// Th context column that was referenced at creation time
            /// </summary>
            public string ReferencedColumn => _refColumn;

            /// <summary>
            /// Sets the context column
            /// </summary>
            /// <param name="columnName"></param>
            private void SetContextColumn(string columnName)
            {
                _refColumn = columnName;
            }
        }
    }
}
