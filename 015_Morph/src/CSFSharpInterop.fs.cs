[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class DateTimeColumnFactory {
    /// <summary>
    /// Folds one value into a running hash by shifting the seed left by 6 and right by 2, summing
    /// both shifts with the value, and adding a fixed constant. For example, seed 0 and value 1
    /// give 0 + 0 + 1 + (-1640531527) = -1640531526. The seed is mixed at every step, so the result
    /// depends on the order of the calls: reordering the steps in HashOptions changes every hash.
    /// The right shift is arithmetic and keeps the sign of a negative seed.
    /// </summary>
    private static int CombineHash(int seed, int value) {
        return -1640531527 + (value + ((seed << 6) + (seed >> 2)));
    }

    /// <summary>
    /// Structural hash of a DateTimeOptions record. It starts from 0 and folds all 22 fields
    /// through CombineHash, in reverse of their declaration order, ending with SourceField.
    /// Booleans contribute 1 or 0, the option-typed fields and SourceField go through F#'s generic
    /// hash with the given comparer, and WeekStartDay uses its own comparer-aware GetHashCode.
    /// Every field the equality chains compare is hashed here, so records they call equal hash
    /// alike. A new record field must be added both here and in those chains. The unit argument is
    /// not read.
    /// </summary>
    internal static int HashOptions(System.Collections.IEqualityComparer comparer, DateTimeColumnFactory.DateTimeOptions options,
        Microsoft.FSharp.Core.Unit unit) {
        int hash = 0;
        // FormatString is folded in first, so every later step mixes its contribution again.
        hash = CombineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comparer, options.FormatString));
        hash = CombineHash(hash, options.WeekStartDay.GetHashCode(comparer));
        // Each flag contributes 1 when set and 0 when clear. Toggling IncludeMilliseconds, for
        // example, changes only the third folded input, from 1 to 0, and every step after it.
        hash = CombineHash(hash, options.IncludeMilliseconds ? 1 : 0);
        hash = CombineHash(hash, options.IncludeSeconds ? 1 : 0);
        hash = CombineHash(hash, options.IncludeMinutes ? 1 : 0);
        hash = CombineHash(hash, options.IncludeAmPm ? 1 : 0);
        hash = CombineHash(hash, options.IncludeHour24 ? 1 : 0);
        hash = CombineHash(hash, options.IncludeHour12 ? 1 : 0);
        hash = CombineHash(hash, options.IncludeWeekEnd ? 1 : 0);
        hash = CombineHash(hash, options.IncludeWeekStart ? 1 : 0);
        hash = CombineHash(hash, options.IncludeMonthEnd ? 1 : 0);
        hash = CombineHash(hash, options.IncludeMonthStart ? 1 : 0);
        hash = CombineHash(hash, options.IncludeIsoWeekNumber ? 1 : 0);
        hash = CombineHash(hash, options.IncludeDayOfYear ? 1 : 0);
        // The display options are hashed as whole options, so both whether the part is selected
        // (Some or None) and the display type inside it affect the hash.
        hash = CombineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions
                .FunctionsDateTime.DisplayType>>(comparer, options.WeekdayDisplay));
        hash = CombineHash(hash, options.IncludeDay ? 1 : 0);
        hash = CombineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions
                .FunctionsDateTime.DisplayType>>(comparer, options.YearMonthDisplay));
        hash = CombineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions
                .FunctionsDateTime.DisplayType>>(comparer, options.MonthDisplay));
        hash = CombineHash(hash, options.IncludeYearQuarter ? 1 : 0);
        hash = CombineHash(hash, options.IncludeQuarter ? 1 : 0);
        hash = CombineHash(hash, options.IncludeYear ? 1 : 0);
        // SourceField is folded last, through the generic structural hash of Field with the same
        // comparer used for the other fields.
        hash = CombineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic<Morph.FSContracts.Field>(comparer, options.SourceField));
        return hash;
    }

    /// <summary>
    /// Last part of the comparer-based equality chain. It is reached only after
    /// EqualOptionsWithComparer has matched everything from the display options through
    /// IncludeWeekStart. It compares the remaining seven time and week-end flags with ==, then
    /// WeekStartDay through its comparer-aware Equals (cast to object to fit that overload), and
    /// finally FormatString with F#'s generic equality under the same comparer. The &amp;&amp;
    /// chain short-circuits, so the comparer calls run only when every flag already matches.
    /// </summary>
    internal static bool EqualOptionsTailWithComparer(DateTimeColumnFactory.DateTimeOptions first, DateTimeColumnFactory.DateTimeOptions second,
        System.Collections.IEqualityComparer comparer, Microsoft.FSharp.Core.Unit unit) {
        return first.IncludeWeekEnd == second.IncludeWeekEnd
            && first.IncludeHour12 == second.IncludeHour12
            && first.IncludeHour24 == second.IncludeHour24
            && first.IncludeAmPm == second.IncludeAmPm
            && first.IncludeMinutes == second.IncludeMinutes
            && first.IncludeSeconds == second.IncludeSeconds
            && first.IncludeMilliseconds == second.IncludeMilliseconds
            && first.WeekStartDay.Equals((object)second.WeekStartDay, comparer)
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic
                <Microsoft.FSharp.Core.FSharpOption<string>>(comparer, first.FormatString, second.FormatString);
    }

    /// <summary>
    /// Middle of the comparer-based chain started by Equals(object, IEqualityComparer), which has
    /// already compared SourceField, IncludeYear, IncludeQuarter and IncludeYearQuarter. The three
    /// display options are compared as whole options with the comparer, so an unselected part
    /// (None) never matches a selected one, and two selected parts must also agree on display type.
    /// After the day-to-week-start flags it hands over to EqualOptionsTailWithComparer. Across the
    /// three methods each of the 22 fields is compared once.
    /// </summary>
    internal static bool EqualOptionsWithComparer(DateTimeColumnFactory.DateTimeOptions first, DateTimeColumnFactory.DateTimeOptions second,
        System.Collections.IEqualityComparer comparer, Microsoft.FSharp.Core.Unit unit) {
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>>(
                comparer, first.MonthDisplay, second.MonthDisplay)
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>>(
                comparer, first.YearMonthDisplay, second.YearMonthDisplay)
            && first.IncludeDay == second.IncludeDay
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>>(
                comparer, first.WeekdayDisplay, second.WeekdayDisplay)
            && first.IncludeDayOfYear == second.IncludeDayOfYear
            && first.IncludeIsoWeekNumber == second.IncludeIsoWeekNumber
            && first.IncludeMonthStart == second.IncludeMonthStart
            && first.IncludeMonthEnd == second.IncludeMonthEnd
            && first.IncludeWeekStart == second.IncludeWeekStart
            && DateTimeColumnFactory.EqualOptionsTailWithComparer(first, second, comparer, null);
    }

    /// <summary>
    /// Tail of the IEquatable chain used by Equals(DateTimeOptions). It covers the week-start and
    /// week-end flags, the six time flags, WeekStartDay and FormatString. Unlike the comparer-based
    /// tail, it uses the parameterless WeekStartDay.Equals and F#'s ER equality for the format
    /// option. It begins with IncludeWeekStart because EqualOptions stops just before that flag.
    /// </summary>
    internal static bool EqualOptionsTail(DateTimeColumnFactory.DateTimeOptions first, DateTimeColumnFactory.DateTimeOptions second,
        Microsoft.FSharp.Core.Unit unit) {
        return first.IncludeWeekStart == second.IncludeWeekStart
            && first.IncludeWeekEnd == second.IncludeWeekEnd
            && first.IncludeHour12 == second.IncludeHour12
            && first.IncludeHour24 == second.IncludeHour24
            && first.IncludeAmPm == second.IncludeAmPm
            && first.IncludeMinutes == second.IncludeMinutes
            && first.IncludeSeconds == second.IncludeSeconds
            && first.IncludeMilliseconds == second.IncludeMilliseconds
            && first.WeekStartDay.Equals(second.WeekStartDay)
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<string>>(first.FormatString, second.FormatString);
    }

    /// <summary>
    /// Middle of the IEquatable chain. After Equals(DateTimeOptions) has compared SourceField, year
    /// and quarter, this compares IncludeYearQuarter, the three display options under ER equality,
    /// and the day through month-end flags, then calls EqualOptionsTail. Its split points differ
    /// from the comparer-based chain, which checks IncludeYearQuarter in Equals and
    /// IncludeWeekStart in its middle part. Moving a comparison between methods therefore needs
    /// both chains rechecked, so that no field is skipped or compared twice.
    /// </summary>
    internal static bool EqualOptions(DateTimeColumnFactory.DateTimeOptions first, DateTimeColumnFactory.DateTimeOptions second,
        Microsoft.FSharp.Core.Unit unit) {
        return first.IncludeYearQuarter == second.IncludeYearQuarter
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>
                >(first.MonthDisplay, second.MonthDisplay)
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>
                >(first.YearMonthDisplay, second.YearMonthDisplay)
            && first.IncludeDay == second.IncludeDay
            && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<
                Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>
                >(first.WeekdayDisplay, second.WeekdayDisplay)
            && first.IncludeDayOfYear == second.IncludeDayOfYear
            && first.IncludeIsoWeekNumber == second.IncludeIsoWeekNumber
            && first.IncludeMonthStart == second.IncludeMonthStart
            && first.IncludeMonthEnd == second.IncludeMonthEnd
            && DateTimeColumnFactory.EqualOptionsTail(first, second, null);
    }

    /// <summary>
    /// Turns a part's include flag and its contract-level display choice into the evaluation
    /// library's DisplayType option. It returns None when the part is not included, and otherwise
    /// Some of the matching case. CreateOptions uses it for month, year-month and weekday, so in
    /// DateTimeOptions a Some value both selects the column and carries its display. For example,
    /// (true, Number) gives Some InNumber, while (false, Number) gives None.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
    internal static Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime
        .DisplayType> ToDisplayType(bool include, Morph.CSContracts.DateTimePartDisplayType displayType) {
        // The display type is examined only when the part is included, so an unrecognised display
        // value on an unselected part never reaches the fallback branch below.
        if (include) {
            Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType result;

            switch (displayType) {
                case Morph.CSContracts.DateTimePartDisplayType.English:
                    result = Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType.English;
                    break;
                case Morph.CSContracts.DateTimePartDisplayType.Local:
                    result = Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType.Local;
                    break;
                case Morph.CSContracts.DateTimePartDisplayType.Number:
                    result = Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType.InNumber;
                    break;
                // Any display value other than English, Local or Number takes its result from
                // Helper.systemfail with a looked-up message. The switch has no other fallback.
                default:
                    result = Morph.FSContracts.Helper.systemfail<
                        Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType>(StringLookup.LookupString(-1667716575));
                    break;
            }

            return Microsoft.FSharp.Core.FSharpOption<Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime
                .DisplayType>.Some(result);
        } else
            return null;
    }

    /// <summary>
    /// Maps the contract's week-start day onto the evaluation library's WeekStart value. The
    /// weekday-name, week-start and week-end functions take this value, and it feeds the record's
    /// hash and equality. Only Sunday and Monday have their own cases.
    /// </summary>
    internal static Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart ToWeekStart(
        Morph.CSContracts.WeekStartDay weekStartDay) {
        switch (weekStartDay) {
            case Morph.CSContracts.WeekStartDay.Sunday:
                return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart.Sunday;
            case Morph.CSContracts.WeekStartDay.Monday:
                return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart.Monday;
            // CreateOptions calls this for every action, whether or not any week-based part is
            // selected. A week-start value other than Sunday or Monday therefore reaches
            // Helper.systemfail even when no column would use it.
            default:
                return Morph.FSContracts.Helper.systemfail<
                    Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart>(StringLookup.LookupString(-1667716530));
        }
    }

    /// <summary>
    /// Builds the options record from the action's settings. It is called once per Run, and the
    /// result drives both which columns BuildColumnSpecs creates and which source column
    /// ColumnFieldFactory reads. Plain include flags are copied across, the three displayable parts
    /// become options through ToDisplayType, the week start is converted by ToWeekStart, and the
    /// format text becomes an option.
    /// </summary>
    internal static DateTimeColumnFactory.DateTimeOptions CreateOptions(Morph.CSContracts.Actions.MakeDateTimeColumnsAction action) {
        // The source field is looked up by the action's column name among the fields of the first
        // input's dataset. Run later appends the new fields to that same field array.
        Morph.FSContracts.Field sourceField =
            Morph.DataServices.DatasetModule.TrySelectField(action.ColumnName, ((action).FirstInput).Dataset.Fields);
        // When FormattedDate is off, the format text is dropped even if Format holds text, so no
        // formatted column is built. When it is on, Format is wrapped as given, with no check for
        // empty text.
        Microsoft.FSharp.Core.FSharpOption<string> formatString =
            action.FormattedDate ? Microsoft.FSharp.Core.FSharpOption<string>.Some(action.Format) : null;

        // Arguments are positional and must follow the DateTimeOptions constructor order exactly.
        // Many neighbours share the bool type, so a swap (for example MonthStart with MonthEnd)
        // would compile and select the wrong columns without any error.
        return new DateTimeColumnFactory.DateTimeOptions(
            sourceField,
            action.Year,
            action.Quarter,
            action.YearQuarter,
            DateTimeColumnFactory.ToDisplayType(action.Month, action.MonthDisplayType),
            DateTimeColumnFactory.ToDisplayType(action.YearMonth, action.YearMonthDisplayType),
            action.Day,
            DateTimeColumnFactory.ToDisplayType(action.Weekday, action.WeekdayDisplayType),
            action.DayOfYear,
            action.IsoWeekNumber,
            action.MonthStart,
            action.MonthEnd,
            action.WeekStart,
            action.WeekEnd,
            action.Hour12,
            action.Hour24,
            action.AmPm,
            action.Minutes,
            action.Seconds,
            action.Milliseconds,
            DateTimeColumnFactory.ToWeekStart(action.WeekStartDay),
            formatString);
    }

    /// <summary>
    /// Applies a per-cell function to a whole column, keeping the column's storage form where it
    /// can. An empty column is returned as is, and a constant column maps its single constant once.
    /// A compressed column with an exact vocabulary maps only its vocabulary and reuses its index
    /// vector. Any other column is mapped cell by cell into a builder sized to the input length.
    /// ColumnMapper calls this once per new column, always with the same source column.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
    internal static Morph.FSContracts.ColumnBase TransformColumn(System.Threading.CancellationToken token,
        Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> cellFunc, Morph.FSContracts.ColumnBase column) {
        // With zero rows the input column object itself is returned, not a new column, and
        // cellFunc is never called.
        if (column.Length == 0)
            return column;

        // A constant column keeps its length and becomes a new constant column of the mapped
        // value, so a million rows holding one date cost a single call of the part function. This
        // path makes no cancellation check.
        Morph.FSContracts.ConstantColumn constantColumn = column as Morph.FSContracts.ConstantColumn;

        if (constantColumn != null)
            return new Morph.FSContracts.ConstantColumn(constantColumn.Length,
                cellFunc.Invoke(constantColumn.Constant));

        // Only a compressed column whose vocabulary is exact takes the vocabulary path. A
        // compressed column without that flag falls through to the cell-by-cell path further down.
        Morph.FSContracts.CompressedColumn compressedColumn = column as Morph.FSContracts.CompressedColumn;

        if (compressedColumn != null && compressedColumn.IsVocabularyExact) {
            // Shared mutable flag. VocabularyCellMapper sets it while MapIndexed runs, so it can
            // be read only after the mapping has finished, as the next statement does.
            Microsoft.FSharp.Core.FSharpRef<bool> producedNothing = new Microsoft.FSharp.Core.FSharpRef<bool>(false);
            // Maps each vocabulary entry once instead of every row. For example, a compressed
            // column of 100,000 rows with 12 vocabulary entries calls cellFunc 11 times, because
            // the mapper passes the entry at index 0 through unchanged.
            Morph.FSContracts.Cell[] vocabulary =
                Microsoft.FSharp.Collections.ArrayModule.MapIndexed<Morph.FSContracts.Cell, Morph.FSContracts.Cell>(
                    new DateTimeColumnFactory.VocabularyCellMapper(token, cellFunc, producedNothing), compressedColumn.Vocabulary);
            // The result is marked as holding Nothing if the source already did, or if any mapped
            // vocabulary entry came out equal to Cell.Nothing.
            bool hasNothing = producedNothing.contents || compressedColumn.HasNothing;

            // Different source values can map to equal cells, for example two dates in the same
            // year under the year function. The mapped vocabulary is therefore handed with the
            // original index vector and the combined flag to DeduplicateVocabulary rather than
            // used directly.
            return Morph.FSContracts.CompressedColumn.DeduplicateVocabulary(vocabulary, compressedColumn.Vector, hasNothing, true);
        }

        // Fallback for every other column kind. The builder gets the input length up front, and
        // cells are added in source order, so row positions in the new column line up with the
        // input rows.
        Morph.FSContracts.ColumnBuilder builder = new Morph.FSContracts.ColumnBuilder(column.Length);
        // The token is checked before each cell is mapped, so a cancellation stops the build part
        // way with OperationCanceledException instead of finishing the column.
        Microsoft.FSharp.Collections.SeqModule.Iterate<Morph.FSContracts.Cell>(
            new DateTimeColumnFactory.CellColumnAppender(token, cellFunc, builder), column.toSeq());
        return builder.ToColumn();
    }

    internal static Morph.FSContracts.Cell EmptyCell() {
        return Morph.FSContracts.Cell.Nothing;
    }

    /// <summary>
    /// Wraps a column name and its cell function as Some of a pair, the slot form BuildColumnSpecs
    /// stores for a selected part.
    /// </summary>
    private static Microsoft.FSharp.Core.FSharpOption<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell,
        Morph.FSContracts.Cell>>> CellSpec(string name,
        Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> cellFunc) {
        return Microsoft.FSharp.Core.FSharpOption<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell,
            Morph.FSContracts.Cell>>>.Some(
            new System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>>(name, cellFunc));
    }

    /// <summary>
    /// Turns the options into an ordered array of (name, column function) pairs, one per selected
    /// part. Each of 20 fixed slots gets Some when its option is set and None otherwise. The None
    /// slots are dropped, and each remaining cell function is wrapped in a ColumnMapper carrying
    /// the cancellation token. Slot order, not the order of the action's settings, sets the order
    /// of the new columns: with only IncludeYear and IncludeHour24 set, the result has two pairs,
    /// the year pair first.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
    internal static System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<TColumn, Morph.FSContracts.ColumnBase>>[] BuildColumnSpecs<TColumn>(
        System.Threading.CancellationToken token, DateTimeColumnFactory.DateTimeOptions options) where TColumn : Morph.FSContracts.ColumnBase {
        // One slot per possible part. The indices below must stay 0 to 19 and unique: a slot
        // assigned twice would overwrite an earlier part, and an unassigned slot stays None and is
        // dropped.
        Microsoft.FSharp.Core.FSharpOption<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>
            >>[] candidates =
                new Microsoft.FSharp.Core.FSharpOption<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell,
                    Morph.FSContracts.Cell>>>[20];

        // Slot 0 is the formatted-date column, built only when CreateOptions put a format string
        // in the options. The text is unwrapped here and stored in the FormatFunc.
        candidates[0] = options.FormatString != null
            ? CellSpec(StringLookup.LookupString(-1667716504),
                new DateTimeColumnFactory.FormatFunc(options.FormatString.Value, DateTimeColumnFactory.FormatDefault.Instance))
            : null;
        // Year, quarter and year-quarter (slots 1 to 3) are plain flags. Each selected one gets a
        // new cell function holding that part's shared default-function instance.
        candidates[1] = options.IncludeYear
            ? CellSpec(StringLookup.LookupString(-1667716195),
                new DateTimeColumnFactory.YearFunc(DateTimeColumnFactory.YearDefault.Instance))
            : null;
        candidates[2] = options.IncludeQuarter
            ? CellSpec(StringLookup.LookupString(-1667716216),
                new DateTimeColumnFactory.QuarterFunc(DateTimeColumnFactory.QuarterDefault2.Instance))
            : null;
        candidates[3] = options.IncludeYearQuarter
            ? CellSpec(StringLookup.LookupString(-1667716166),
                new DateTimeColumnFactory.YearQuarterFunc(DateTimeColumnFactory.YearQuarterDefault.Instance))
            : null;
        // Month, year-month and weekday (slots 4, 5 and 7) are selected by their display option
        // being Some, and the display type inside it is passed to the cell function.
        candidates[4] = options.MonthDisplay != null
            ? CellSpec(StringLookup.LookupString(-1667716183),
                new DateTimeColumnFactory.MonthFunc(options.MonthDisplay.Value, DateTimeColumnFactory.MonthDefault.Instance))
            : null;
        candidates[5] = options.YearMonthDisplay != null
            ? CellSpec(StringLookup.LookupString(-1667716139),
                new DateTimeColumnFactory.YearMonthFunc(options.YearMonthDisplay.Value, DateTimeColumnFactory.YearMonthDefault.Instance))
            : null;
        // The day function is given QuarterDefault.Instance as its default, while slot 2 uses
        // QuarterDefault2.Instance. Both return Cell.Nothing.
        candidates[6] = options.IncludeDay
            ? CellSpec(StringLookup.LookupString(-1667716150),
                new DateTimeColumnFactory.DayFunc(DateTimeColumnFactory.QuarterDefault.Instance))
            : null;
        // The weekday-name function receives WeekStartDay as well as the display type.
        candidates[7] = options.WeekdayDisplay != null
            ? CellSpec(StringLookup.LookupString(-1667716112),
                new DateTimeColumnFactory.WeekdayNameFunc(options.WeekdayDisplay.Value, options.WeekStartDay,
                    DateTimeColumnFactory.WeekdayDefault.Instance))
            : null;
        // Day of year, ISO week number, month start and month end (slots 8 to 11) are plain flags.
        // Their functions take only a default.
        candidates[8] = options.IncludeDayOfYear
            ? CellSpec(StringLookup.LookupString(-1667716125),
                new DateTimeColumnFactory.DayOfYearFunc(DateTimeColumnFactory.DayOfYearDefault.Instance))
            : null;
        candidates[9] = options.IncludeIsoWeekNumber
            ? CellSpec(StringLookup.LookupString(-1667716335),
                new DateTimeColumnFactory.IsoWeekFunc(DateTimeColumnFactory.IsoWeekDefault.Instance))
            : null;
        candidates[10] = options.IncludeMonthStart
            ? CellSpec(StringLookup.LookupString(-1667716341),
                new DateTimeColumnFactory.MonthStartFunc(DateTimeColumnFactory.MonthStartDefault.Instance))
            : null;
        candidates[11] = options.IncludeMonthEnd
            ? CellSpec(StringLookup.LookupString(-1667716295),
                new DateTimeColumnFactory.MonthEndFunc(DateTimeColumnFactory.MonthEndDefault.Instance))
            : null;
        // WeekStartDay is passed to the week-start and week-end functions here and to the weekday
        // function above, and to no other slot.
        candidates[12] = options.IncludeWeekStart
            ? CellSpec(StringLookup.LookupString(-1667716311),
                new DateTimeColumnFactory.WeekStartFunc(options.WeekStartDay, DateTimeColumnFactory.WeekStartDefault.Instance))
            : null;
        candidates[13] = options.IncludeWeekEnd
            ? CellSpec(StringLookup.LookupString(-1667716258),
                new DateTimeColumnFactory.WeekEndFunc(options.WeekStartDay, DateTimeColumnFactory.WeekEndDefault.Instance))
            : null;
        // Slots 14 to 19 cover the time of day: hour on a 12-hour and a 24-hour clock, AM/PM,
        // minutes, seconds and milliseconds, each under its own flag.
        candidates[14] = options.IncludeHour12
            ? CellSpec(StringLookup.LookupString(-1667716279),
                new DateTimeColumnFactory.Hour12Func(DateTimeColumnFactory.Hour12Default.Instance))
            : null;
        candidates[15] = options.IncludeHour24
            ? CellSpec(StringLookup.LookupString(-1667716254),
                new DateTimeColumnFactory.Hour24Func(DateTimeColumnFactory.Hour24Default.Instance))
            : null;
        candidates[16] = options.IncludeAmPm
            ? CellSpec(StringLookup.LookupString(-1667717993),
                new DateTimeColumnFactory.AmPmFunc(DateTimeColumnFactory.AmPmDefault.Instance))
            : null;
        candidates[17] = options.IncludeMinutes
            ? CellSpec(StringLookup.LookupString(-1667718013),
                new DateTimeColumnFactory.MinutesFunc(DateTimeColumnFactory.MinutesDefault.Instance))
            : null;
        candidates[18] = options.IncludeSeconds
            ? CellSpec(StringLookup.LookupString(-1667718003),
                new DateTimeColumnFactory.SecondsFunc(DateTimeColumnFactory.SecondsDefault.Instance))
            : null;
        candidates[19] = options.IncludeMilliseconds
            ? CellSpec(StringLookup.LookupString(-1667717953),
                new DateTimeColumnFactory.MillisecondsFunc(DateTimeColumnFactory.MillisecondsDefault.Instance))
            : null;

        // OptionIdentity returns each slot unchanged, so Array.choose keeps the pair inside every
        // Some slot and skips every None slot, preserving slot order. With no part selected the
        // result is empty, and ColumnFieldFactory then makes no fields.
        System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>>[] chosen =
            Microsoft.FSharp.Collections.ArrayModule
                .Choose<Microsoft.FSharp.Core.FSharpOption<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell,
                    Morph.FSContracts.Cell>>>, System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell,
                    Morph.FSContracts.Cell>>>(DateTimeColumnFactory.OptionIdentity.Instance, candidates);

        // Same length as the chosen pairs, so position i here matches position i in slot order.
        System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<TColumn, Morph.FSContracts.ColumnBase>>[] specs =
            new System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<TColumn, Morph.FSContracts.ColumnBase>>[chosen.Length];

        for (int index = 0; index < specs.Length; index++) {
            System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>> spec = chosen[index];
            // The name is kept, and the Cell-to-Cell function is lifted to a column function.
            // Every wrapper shares the one token, so a single cancellation stops whichever column
            // is being built.
            specs[index] = new System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<TColumn, Morph.FSContracts.ColumnBase>>(spec.Item1,
                new DateTimeColumnFactory.ColumnMapper<TColumn>(token, spec.Item2));
        }

        return specs;
    }

    /// <summary>
    /// The run of the action: one new column per selected part, made from the source column of the
    /// first input, added after the input's columns.
    /// </summary>
    internal static Morph.FSContracts.Field[] Run(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.MakeDateTimeColumnsAction action) {
        // The options are built once and shared by the spec builder and the field factory, so both
        // see the same source field and the same selections.
        DateTimeColumnFactory.DateTimeOptions options = DateTimeColumnFactory.CreateOptions(action);
        // The first input's fields serve twice: for naming the new fields and as the array the new
        // fields are appended to.
        Morph.FSContracts.Field[] fields = ((action).FirstInput).Dataset.Fields;
        // Array.map calls ColumnFieldFactory for each spec in slot order, and each call computes
        // its whole column right away. TColumn is fixed to ColumnBase, so ColumnMapper accepts the
        // source field's column as it is.
        return Morph.DataServices.DatasetModule.AppendFields(Microsoft.FSharp.Collections.ArrayModule.Map(new DateTimeColumnFactory.ColumnFieldFactory(action, fields, options),
            DateTimeColumnFactory.BuildColumnSpecs<Morph.FSContracts.ColumnBase>(context.CancellationToken, options)), fields);
    }

    /// <summary>
    /// Default for the year function in slot 1. Invoke ignores the unit argument and returns
    /// Cell.Nothing, and BuildColumnSpecs passes the one static Instance to every YearFunc.
    /// </summary>
    [System.Serializable]
    internal sealed class YearDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.YearDefault Instance = new DateTimeColumnFactory.YearDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal YearDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 11 (IncludeMonthEnd). Invoke passes the stored default and the cell
    /// to FunctionsDateTime.funMonthEndWithDefault, which holds the month-end logic.
    /// </summary>
    [System.Serializable]
    internal sealed class MonthEndFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MonthEndFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funMonthEndWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Cell function for slot 18 (IncludeSeconds). It holds only a default and delegates each cell
    /// to funSecondsWithDefault.
    /// </summary>
    [System.Serializable]
    internal sealed class SecondsFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SecondsFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funSecondsWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Default for the 24-hour function in slot 15. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class Hour24Default : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.Hour24Default Instance = new DateTimeColumnFactory.Hour24Default();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal Hour24Default() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the day-of-year function in slot 8. Invoke returns Cell.Nothing, and the static
    /// Instance is the one passed in.
    /// </summary>
    [System.Serializable]
    internal sealed class DayOfYearDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.DayOfYearDefault Instance = new DateTimeColumnFactory.DayOfYearDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DayOfYearDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the month function in slot 4. It returns Cell.Nothing and is shared through the
    /// static Instance by every MonthFunc.
    /// </summary>
    [System.Serializable]
    internal sealed class MonthDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.MonthDefault Instance = new DateTimeColumnFactory.MonthDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MonthDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Turns one (name, column function) pair from BuildColumnSpecs into a new field of the action.
    /// It holds the action, the first input's fields and the options, all shared by every pair in
    /// one Run.
    /// </summary>
    [System.Serializable]
    internal sealed class ColumnFieldFactory : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.ColumnBase,
        Morph.FSContracts.ColumnBase>>, Morph.FSContracts.Field> {
        public Morph.CSContracts.Actions.MakeDateTimeColumnsAction SourceAction;
        public Morph.FSContracts.Field[] Fields;
        /// <summary>
        /// Only Options.SourceField is read by Invoke. The selections inside the options were
        /// already applied when the pairs were built.
        /// </summary>
        public DateTimeColumnFactory.DateTimeOptions Options;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ColumnFieldFactory(Morph.CSContracts.Actions.MakeDateTimeColumnsAction sourceAction, Morph.FSContracts.Field[] fields,
            DateTimeColumnFactory.DateTimeOptions options) {
            this.SourceAction = sourceAction;
            this.Fields = fields;
            this.Options = options;
        }

        public override Morph.FSContracts.Field Invoke(
            System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.ColumnBase, Morph.FSContracts.ColumnBase>> spec) {
            // The pair's name is passed through ActionNavigator.fqx together with the existing
            // fields before NewField receives it.
            string name = spec.Item1;

            Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.ColumnBase, Morph.FSContracts.ColumnBase> columnFunc =
                spec.Item2;

            // The length and format are left as empty nullables, and the third NewField argument
            // is null, so NewField gets no explicit value for any of them.
            System.Nullable<int> length = default;
            System.Nullable<Morph.FSContracts.ColumnFormat> format = default;
            // The column is computed here by applying the pair's column function to the column of
            // Options.SourceField, so each new field costs one full pass over the source column
            // unless TransformColumn takes its constant or vocabulary shortcut.
            return this.SourceAction.NewField(ActionNavigator.fqx(name, this.Fields),
                columnFunc.Invoke(this.Options.SourceField.Column), null, length, format);
        }
    }

    /// <summary>
    /// Default for the month-start function in slot 10. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class MonthStartDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.MonthStartDefault Instance = new DateTimeColumnFactory.MonthStartDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MonthStartDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the minutes function in slot 17. It returns Cell.Nothing, and BuildColumnSpecs
    /// uses the static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class MinutesDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.MinutesDefault Instance = new DateTimeColumnFactory.MinutesDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MinutesDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 13 (IncludeWeekEnd). It stores the week start taken from the options,
    /// so the same date can give a different week end for Sunday and Monday starts, and delegates
    /// to funWeekEndWithDefault.
    /// </summary>
    [System.Serializable]
    internal sealed class WeekEndFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart WeekStart;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal WeekEndFunc(Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart weekStart,
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.WeekStart = weekStart;
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funWeekEndWithDefault(this.WeekStart,
                this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Cell function for slot 6 (IncludeDay). It delegates each cell to funDayWithDefault with the
    /// stored default, which BuildColumnSpecs sets to QuarterDefault.Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class DayFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DayFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funDayWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Lifts a Cell-to-Cell function to a column function. It keeps the token and the cell function
    /// so that each column built through it goes through TransformColumn's shortcuts and per-cell
    /// cancellation checks.
    /// </summary>
    [System.Serializable]
    internal sealed class ColumnMapper<TColumn> : Microsoft.FSharp.Core.FSharpFunc<TColumn, Morph.FSContracts.ColumnBase> where TColumn : Morph.FSContracts.ColumnBase {
        public System.Threading.CancellationToken Token;
        public Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> CellFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ColumnMapper(System.Threading.CancellationToken token, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> cellFunc) {
            this.Token = token;
            this.CellFunc = cellFunc;
        }

        /// <summary>
        /// The column is passed straight through. Which path TransformColumn takes depends on the
        /// runtime kind of this column, not on TColumn.
        /// </summary>
        public override Morph.FSContracts.ColumnBase Invoke(TColumn column) {
            return DateTimeColumnFactory.TransformColumn(this.Token, this.CellFunc, column);
        }
    }

    /// <summary>
    /// Default for the year-quarter function in slot 3. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class YearQuarterDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.YearQuarterDefault Instance = new DateTimeColumnFactory.YearQuarterDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal YearQuarterDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    [System.Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType | Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    internal
        sealed partial class DateTimeOptions : System.IEquatable<DateTimeColumnFactory.DateTimeOptions>, System.Collections.IStructuralEquatable {
        /// <summary>
        /// Field whose column every new column is computed from. CreateOptions fills it from the
        /// action's column name, and it is compared and hashed like the flags below.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Morph.FSContracts.Field SourceField;

        /// <summary>
        /// The Include flags each select one part's column in BuildColumnSpecs. A clear flag leaves
        /// that slot empty and adds no field.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeYear;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeQuarter;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeYearQuarter;

        /// <summary>
        /// None means no month column. Some both selects the column and carries the display type
        /// passed to MonthFunc. YearMonthDisplay and WeekdayDisplay follow the same rule.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpOption<
            Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType> MonthDisplay;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpOption<
            Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType> YearMonthDisplay;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeDay;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpOption<
            Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType> WeekdayDisplay;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeDayOfYear;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeIsoWeekNumber;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeMonthStart;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeMonthEnd;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeWeekStart;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeWeekEnd;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeHour12;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeHour24;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeAmPm;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeMinutes;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeSeconds;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal bool IncludeMilliseconds;

        /// <summary>
        /// Always set, even when no week-based column is selected, because CreateOptions converts
        /// it for every action. It takes part in equality and hashing, so two records that differ
        /// only here are unequal.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart WeekStartDay;

        /// <summary>
        /// Some only when the action asked for a formatted date. The text inside becomes
        /// FormatFunc's format string for slot 0.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpOption<string> FormatString;

        /// <summary>
        /// Stores each argument in the matching field, with no checks. CreateOptions relies on this
        /// exact positional order.
        /// </summary>
        internal DateTimeOptions(Morph.FSContracts.Field sourceField, bool includeYear, bool includeQuarter, bool includeYearQuarter,
            Microsoft.FSharp.Core.FSharpOption<
                Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType> monthDisplay,
            Microsoft.FSharp.Core.FSharpOption<
                Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType> yearMonthDisplay, bool includeDay,
            Microsoft.FSharp.Core.FSharpOption<
                Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType> weekdayDisplay, bool includeDayOfYear,
            bool includeIsoWeekNumber, bool includeMonthStart, bool includeMonthEnd, bool includeWeekStart, bool includeWeekEnd,
            bool includeHour12, bool includeHour24, bool includeAmPm, bool includeMinutes, bool includeSeconds, bool includeMilliseconds,
            Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart weekStartDay,
            Microsoft.FSharp.Core.FSharpOption<string> formatString) {
            this.SourceField = sourceField;
            this.IncludeYear = includeYear;
            this.IncludeQuarter = includeQuarter;
            this.IncludeYearQuarter = includeYearQuarter;
            this.MonthDisplay = monthDisplay;
            this.YearMonthDisplay = yearMonthDisplay;
            this.IncludeDay = includeDay;
            this.WeekdayDisplay = weekdayDisplay;
            this.IncludeDayOfYear = includeDayOfYear;
            this.IncludeIsoWeekNumber = includeIsoWeekNumber;
            this.IncludeMonthStart = includeMonthStart;
            this.IncludeMonthEnd = includeMonthEnd;
            this.IncludeWeekStart = includeWeekStart;
            this.IncludeWeekEnd = includeWeekEnd;
            this.IncludeHour12 = includeHour12;
            this.IncludeHour24 = includeHour24;
            this.IncludeAmPm = includeAmPm;
            this.IncludeMinutes = includeMinutes;
            this.IncludeSeconds = includeSeconds;
            this.IncludeMilliseconds = includeMilliseconds;
            this.WeekStartDay = weekStartDay;
            this.FormatString = formatString;
        }

        /// <summary>
        /// Formats the whole record through F#'s printf machinery, using a format text looked up at
        /// run time and applied to this instance.
        /// </summary>
        public override string ToString() {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<
                Microsoft.FSharp.Core.FSharpFunc<DateTimeColumnFactory.DateTimeOptions, string>>(
                new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<DateTimeColumnFactory.DateTimeOptions, string>, Microsoft.FSharp.Core.Unit,
                    string, string, DateTimeColumnFactory.DateTimeOptions>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Hash used by IStructuralEquatable callers. All the work is in HashOptions, which folds
        /// in every field with this comparer.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comparer) {
            return DateTimeColumnFactory.HashOptions(comparer, this, null);
        }

        /// <summary>
        /// Default hash, computed with F#'s generic equality comparer. It therefore equals
        /// GetHashCode(comparer) whenever that comparer is passed in.
        /// </summary>
        public sealed override int GetHashCode() {
            return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// IStructuralEquatable equality. It returns false when obj is null or not a
        /// DateTimeOptions. Otherwise it compares SourceField with the comparer plus the year,
        /// quarter and year-quarter flags, then continues through EqualOptionsWithComparer and its
        /// tail.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) {
            DateTimeColumnFactory.DateTimeOptions other = obj as DateTimeColumnFactory.DateTimeOptions;
            if (other != null)
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.Field>(comparer, this.SourceField, other.SourceField)
                    && this.IncludeYear == other.IncludeYear
                    && this.IncludeQuarter == other.IncludeQuarter
                    && this.IncludeYearQuarter == other.IncludeYearQuarter
                    && DateTimeColumnFactory.EqualOptionsWithComparer(this, other, comparer, null);
            else
                return false;
        }

        /// <summary>
        /// IEquatable equality. A null argument gives false. Otherwise SourceField is compared with
        /// F#'s ER equality along with the year and quarter flags, and EqualOptions covers
        /// IncludeYearQuarter onward.
        /// </summary>
        public bool Equals(DateTimeColumnFactory.DateTimeOptions other) {
            if (other != null)
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.Field>(this.SourceField, other.SourceField)
                    && this.IncludeYear == other.IncludeYear
                    && this.IncludeQuarter == other.IncludeQuarter
                    && DateTimeColumnFactory.EqualOptions(this, other, null);
            else
                return false;
        }

        /// <summary>
        /// Object equality routes to the typed Equals, so Equals(object) and
        /// Equals(DateTimeOptions) always agree. Any other object type, or null, gives false.
        /// </summary>
        public sealed override bool Equals(object obj) {
            DateTimeColumnFactory.DateTimeOptions other = obj as DateTimeColumnFactory.DateTimeOptions;
            if (other != null)
                return Equals(other);
            else
                return false;
        }
    }

    /// <summary>
    /// Cell function for slot 9 (IncludeIsoWeekNumber). It delegates to funIsoWeekNumberWithDefault
    /// with the stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class IsoWeekFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal IsoWeekFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funIsoWeekNumberWithDefault(this.DefaultFunc,
                cell);
        }
    }

    /// <summary>
    /// Cell function for slot 16 (IncludeAmPm). It delegates to funAmPmWithDefault with the stored
    /// default.
    /// </summary>
    [System.Serializable]
    internal sealed class AmPmFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal AmPmFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funAmPmWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Default for the week-end function in slot 13. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class WeekEndDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.WeekEndDefault Instance = new DateTimeColumnFactory.WeekEndDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal WeekEndDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default given to DayFunc for slot 6, not to the quarter function. It returns Cell.Nothing
    /// through the shared static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class QuarterDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.QuarterDefault Instance = new DateTimeColumnFactory.QuarterDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal QuarterDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Identity function over the slot option type, used as Array.choose's chooser so that the
    /// slots that are already Some are kept as they are.
    /// </summary>
    [System.Serializable]
    internal
        sealed class OptionIdentity : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpOption<System.Tuple<string,
            Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>>>, Microsoft.FSharp.Core.FSharpOption<System.Tuple<
            string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>>>> {
        /// <summary>
        /// A single shared instance is enough because Invoke keeps no state.
        /// </summary>
        internal static readonly DateTimeColumnFactory.OptionIdentity Instance = new DateTimeColumnFactory.OptionIdentity();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal OptionIdentity() {
        }

        public override Microsoft.FSharp.Core.FSharpOption<System.Tuple<string, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell,
            Morph.FSContracts.Cell>>> Invoke(Microsoft.FSharp.Core.FSharpOption<System.Tuple<string,
            Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell>>> option) {
            return option;
        }
    }

    /// <summary>
    /// Cell function for slot 2 (IncludeQuarter). It delegates to funQuarterWithDefault with the
    /// stored default, QuarterDefault2.Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class QuarterFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal QuarterFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funQuarterWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Default for the formatted-date function in slot 0. It returns Cell.Nothing through the
    /// shared static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class FormatDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.FormatDefault Instance = new DateTimeColumnFactory.FormatDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FormatDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 10 (IncludeMonthStart). It delegates to funMonthStartWithDefault with
    /// the stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class MonthStartFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MonthStartFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funMonthStartWithDefault(this.DefaultFunc,
                cell);
        }
    }

    /// <summary>
    /// Cell function for slot 17 (IncludeMinutes). It delegates to funMinutesWithDefault with the
    /// stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class MinutesFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MinutesFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funMinutesWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Default for the 12-hour function in slot 14. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class Hour12Default : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.Hour12Default Instance = new DateTimeColumnFactory.Hour12Default();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal Hour12Default() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the weekday-name function in slot 7. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class WeekdayDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.WeekdayDefault Instance = new DateTimeColumnFactory.WeekdayDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal WeekdayDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Per-cell step of TransformColumn's fallback path. It maps one source cell and adds the
    /// result to the shared builder, which holds the new column until ToColumn is called.
    /// </summary>
    [System.Serializable]
    internal sealed class CellColumnAppender : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Microsoft.FSharp.Core.Unit> {
        public System.Threading.CancellationToken Token;
        public Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> CellFunc;
        public Morph.FSContracts.ColumnBuilder Builder;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CellColumnAppender(System.Threading.CancellationToken token, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> cellFunc,
            Morph.FSContracts.ColumnBuilder builder) {
            this.Token = token;
            this.CellFunc = cellFunc;
            this.Builder = builder;
        }

        /// <summary>
        /// Seq.iter calls this in source order, so the builder receives mapped cells in the same
        /// row order as the input.
        /// </summary>
        public override Microsoft.FSharp.Core.Unit Invoke(Morph.FSContracts.Cell cell) {
            // Checked before the cell function runs, so after a cancellation no further cell is
            // mapped or added.
            this.Token.ThrowIfCancellationRequested();
            this.Builder.Add(this.CellFunc.Invoke(cell));
            // Returns null, the value that stands for F#'s unit here.
            return null;
        }
    }

    /// <summary>
    /// Cell function for slot 3 (IncludeYearQuarter). It delegates to funYearQuarterWithDefault
    /// with the stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class YearQuarterFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal YearQuarterFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funYearQuarterWithDefault(this.DefaultFunc,
                cell);
        }
    }

    /// <summary>
    /// Cell function for slot 0. It keeps the unwrapped format text from the options and passes it,
    /// with the default and the cell, to funFormatString.
    /// </summary>
    [System.Serializable]
    internal sealed class FormatFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string FormatString;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FormatFunc(string formatString, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.FormatString = formatString;
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funFormatString(this.DefaultFunc, this.FormatString,
                cell);
        }
    }

    /// <summary>
    /// Default for the month-end function in slot 11. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class MonthEndDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.MonthEndDefault Instance = new DateTimeColumnFactory.MonthEndDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MonthEndDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the seconds function in slot 18. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class SecondsDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.SecondsDefault Instance = new DateTimeColumnFactory.SecondsDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SecondsDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 14 (IncludeHour12). It delegates to funHour12WithDefault with the
    /// stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class Hour12Func : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal Hour12Func(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funHour12WithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Cell function for slot 7. It holds the display type from WeekdayDisplay and the week start
    /// from the options, and passes both with the default to funWeekDayNameWithDisplayType.
    /// </summary>
    [System.Serializable]
    internal sealed class WeekdayNameFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType DisplayType;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart WeekStart;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal WeekdayNameFunc(Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType displayType,
            Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart weekStart,
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DisplayType = displayType;
            this.WeekStart = weekStart;
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funWeekDayNameWithDisplayType(this.WeekStart,
                this.DefaultFunc, this.DisplayType, cell);
        }
    }

    /// <summary>
    /// Two-argument vocabulary mapper used by TransformColumn's compressed path. It maps each
    /// vocabulary entry after the first, checks cancellation per entry, and records in the shared
    /// flag whether any mapped entry equals Cell.Nothing.
    /// </summary>
    [System.Serializable]
    internal sealed class VocabularyCellMapper : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        public System.Threading.CancellationToken Token;
        public Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> CellFunc;
        /// <summary>
        /// Despite its name, this is the producedNothing box from TransformColumn. It turns true
        /// once any mapped entry equals Cell.Nothing and never turns back to false.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpRef<bool> HasValue;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal VocabularyCellMapper(System.Threading.CancellationToken token, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> cellFunc,
            Microsoft.FSharp.Core.FSharpRef<bool> hasValue) {
            this.Token = token;
            this.CellFunc = cellFunc;
            this.HasValue = hasValue;
        }

        public override Morph.FSContracts.Cell Invoke(int index, Morph.FSContracts.Cell cell) {
            // The entry at index 0 is returned unmapped, with no cancellation check and no effect
            // on the flag, so cellFunc runs only for indices 1 and up.
            if (index == 0)
                return cell;

            this.Token.ThrowIfCancellationRequested();
            Morph.FSContracts.Cell result = this.CellFunc.Invoke(cell);
            // The || keeps an earlier true. With entries mapping to (value, Nothing, value), the
            // flag becomes true at the second entry and stays true.
            this.HasValue.contents = this.HasValue.contents
                || result.Equals(Morph.FSContracts.Cell.Nothing, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            return result;
        }
    }

    /// <summary>
    /// Cell function for slot 4. It keeps the display type from MonthDisplay and passes it with the
    /// default to funMonthWithDisplayType.
    /// </summary>
    [System.Serializable]
    internal sealed class MonthFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType DisplayType;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MonthFunc(Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType displayType,
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DisplayType = displayType;
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funMonthWithDisplayType(this.DefaultFunc,
                this.DisplayType, cell);
        }
    }

    /// <summary>
    /// Cell function for slot 1 (IncludeYear). It delegates to funYearWithDefault with the stored
    /// default.
    /// </summary>
    [System.Serializable]
    internal sealed class YearFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal YearFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funYearWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Default for the week-start function in slot 12. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class WeekStartDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.WeekStartDefault Instance = new DateTimeColumnFactory.WeekStartDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal WeekStartDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the milliseconds function in slot 19. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class MillisecondsDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.MillisecondsDefault Instance = new DateTimeColumnFactory.MillisecondsDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MillisecondsDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 15 (IncludeHour24). It delegates to funHour24WithDefault with the
    /// stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class Hour24Func : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal Hour24Func(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funHour24WithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Cell function for slot 8 (IncludeDayOfYear). It delegates to funYearDayWithDefault with the
    /// stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class DayOfYearFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DayOfYearFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funYearDayWithDefault(this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Default for the year-month function in slot 5. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class YearMonthDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.YearMonthDefault Instance = new DateTimeColumnFactory.YearMonthDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal YearMonthDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default given to QuarterFunc for slot 2. It returns Cell.Nothing through the shared static
    /// Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class QuarterDefault2 : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.QuarterDefault2 Instance = new DateTimeColumnFactory.QuarterDefault2();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal QuarterDefault2() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 12 (IncludeWeekStart). It stores the configured week start and passes
    /// it with the default to funWeekStartWithDefault.
    /// </summary>
    [System.Serializable]
    internal sealed class WeekStartFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart WeekStart;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal WeekStartFunc(Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.WeekStart weekStart,
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.WeekStart = weekStart;
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funWeekStartWithDefault(this.WeekStart,
                this.DefaultFunc, cell);
        }
    }

    /// <summary>
    /// Cell function for slot 19 (IncludeMilliseconds). It delegates to funMillisecondsWithDefault
    /// with the stored default.
    /// </summary>
    [System.Serializable]
    internal sealed class MillisecondsFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MillisecondsFunc(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funMillisecondsWithDefault(this.DefaultFunc,
                cell);
        }
    }

    /// <summary>
    /// Default for the AM/PM function in slot 16. It returns Cell.Nothing through the shared static
    /// Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class AmPmDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.AmPmDefault Instance = new DateTimeColumnFactory.AmPmDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal AmPmDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Default for the ISO week function in slot 9. It returns Cell.Nothing through the shared
    /// static Instance.
    /// </summary>
    [System.Serializable]
    internal sealed class IsoWeekDefault : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> {
        internal static readonly DateTimeColumnFactory.IsoWeekDefault Instance = new DateTimeColumnFactory.IsoWeekDefault();

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal IsoWeekDefault() {
        }

        public override Morph.FSContracts.Cell Invoke(Microsoft.FSharp.Core.Unit unit) {
            return Morph.FSContracts.Cell.Nothing;
        }
    }

    /// <summary>
    /// Cell function for slot 5. It keeps the display type from YearMonthDisplay and passes it with
    /// the default to funYearMonthWithDisplayType.
    /// </summary>
    [System.Serializable]
    internal sealed class YearMonthFunc : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType DisplayType;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> DefaultFunc;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal YearMonthFunc(Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.DisplayType displayType,
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Morph.FSContracts.Cell> defaultFunc) {
            this.DisplayType = displayType;
            this.DefaultFunc = defaultFunc;
        }

        public override Morph.FSContracts.Cell Invoke(Morph.FSContracts.Cell cell) {
            return Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funYearMonthWithDisplayType(this.DefaultFunc,
                this.DisplayType, cell);
        }
    }

}
