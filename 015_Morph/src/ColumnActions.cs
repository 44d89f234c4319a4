/*
 * Builds computed columns for two dataset actions: adding new columns and replacing existing ones.
 * Each column expression is compiled into a formula and evaluated by EvaluateColumn, which picks
 * one of three paths: a single value for constant formulas, a pass over the distinct values of a
 * compressed source column when the formula depends deterministically on one field, or a parallel
 * per-row fill otherwise. Added columns are evaluated layer by layer in dependency order, and each
 * finished layer is appended to a shared dataset reference so later layers can read it. The
 * results are sorted back to request order and spliced into the existing fields. Replacements are
 * evaluated in parallel against the original dataset, and any requested name that matches no field
 * fails the action.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Utils;
using Morph.DataServices.Expressions;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Tuple = System.Tuple;
using TypifiedExpression = Morph.CSContracts.TypifiedExpression;

internal static partial class ColumnActions {
	/// <summary>
	/// Maps code 0 to the last slot of the given array and leaves every other code unchanged. With
	/// a vocabulary of 3, the extended array has 4 slots, so code 0 becomes 3 while codes 1 and 2
	/// stay put.
	/// </summary>
	internal static int ResolveLastIndex(Cell[] cells, int index) {
		if (index == 0) {
			return cells.Length - 1;
		}
		return index;
	}

	/// <summary>
	/// Evaluates the formula once per vocabulary entry of a compressed column instead of once per
	/// row, then rebuilds a compressed column from the results. It builds a sample dataset whose
	/// rows are the vocabulary entries themselves and settles entry 0 separately.
	/// ColumnComputeContext.ComputeRange then fills the remaining entries in parallel. The cast
	/// throws if column is not a CompressedColumn.
	/// </summary>
	internal static ColumnBase BuildCompressedColumn(Formula formula, CancellationToken token, int fieldIndex, Field field, ColumnBase column, Unit unit) {
		CompressedColumn compressed = (CompressedColumn)column;
		bool isExact = compressed.IsVocabularyExact;
		int maxValue = compressed.Vocabulary.Length - 1;
		int count = compressed.Vocabulary.Length;

		// Identity vector: row i of the sample points to vocabulary entry i, so evaluating the
		// formula at row i evaluates it on that entry. For a vocabulary of 4 the vector holds 0,
		// 1, 2, 3. Exact vocabularies finish with trimming; others are compacted using the largest
		// code seen, which here is count - 1.
		CompressedBitArray identityVector;
		if (isExact) {
			IntCompressor compressor = new IntCompressor(count, maxValue);
			int i = 0;
			int last = count - 1;
			if (last >= i) {
				do {
					compressor.Add(i);
					i = i + 1;
				} while (i != last + 1);
			}
			CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
			identityVector = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
		} else {
			IntCompressor compressor = new IntCompressor(count, maxValue);
			int maxSeen = 0;
			int i = 0;
			int last = count - 1;
			if (last >= i) {
				do {
					compressor.Add(i);
					if (i > maxSeen) {
						maxSeen = i;
					}
					i = i + 1;
				} while (i != last + 1);
			}
			identityVector = ColumnVector.compactBuilderAndConvertToBitArray(maxSeen, compressor);
		}
		CompressedBitArray vector = identityVector;

		// The sample has one row per vocabulary entry, so its length is the vocabulary size rather
		// than the dataset's row count.
		CompressedColumn vocabularyColumn = new CompressedColumn(compressed.Vocabulary, vector, compressed.HasNothing, true);
		Field sampleField = new Field(field, vocabularyColumn);
		// Every slot from 0 to fieldIndex holds the same sample field, so the field's position in
		// the original dataset resolves to the vocabulary column in the sample.
		Field[] sampleFields = ArrayModule.Replicate(fieldIndex + 1, sampleField);
		Dataset sample = new Dataset(sampleFields);
		// Both refs are shared with the parallel workers through ColumnComputeContext, and the
		// flag is also passed on to DeduplicateVocabulary.
		FSharpRef<bool> nothingMapsToNothing = new FSharpRef<bool>(false);
		FSharpRef<Cell[]> cells = new FSharpRef<Cell[]>(null);
		CompressedBitArray extendedVector;
		CompressedBitArray resultVector;
		if (compressed.HasNothing) {
			// Row 0 of the sample is vocabulary entry 0, which this branch evaluates on its own;
			// its result decides whether the stored codes can be reused unchanged.
			Cell nothingValue = formula.Execute.Invoke(0, sample);
			// When the result is Cell.Nothing, the original vector stays as it is and slot 0 of
			// the result vocabulary keeps Cell.Nothing.
			if (nothingValue.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer)) {
				nothingMapsToNothing.contents = true;
				cells.contents = ArrayModule.Create(compressed.Vocabulary.Length, Cell.Nothing);
				resultVector = compressed.Vector;
			} else {
				// Otherwise the vocabulary grows by one slot that holds the computed value, slot 0
				// stays Cell.Nothing, and every stored code 0 is redirected to the new slot. For a
				// vocabulary of 3 and codes 0, 2, 1, 0, the new codes are 3, 2, 1, 3, and slot 3
				// holds the computed value.
				Cell[] extended = ArrayModule.Create(compressed.Vocabulary.Length + 1, Cell.Nothing);
				extended[compressed.Vocabulary.Length] = nothingValue;
				CompressedBitArray source = compressed.Vector;
				isExact = compressed.IsVocabularyExact;
				// The compressor's upper bound becomes the new last slot so the redirected code
				// fits.
				maxValue = extended.Length - 1;
				// Codes are read back in batches into the reader's shared buffer; after each
				// ReadBatch only the first batchSize entries are valid.
				BatchCompressedIntReader reader = new BatchCompressedIntReader(source.Array, source.BitWidth, source.Length);
				int[] buffer = reader.Buffer;
				IntCompressor compressor = new IntCompressor(source.Length, maxValue);
				CompressedBitArray remapped;
				if (isExact) {
					while (reader.CanRead()) {
						int batchSize = reader.ReadBatch();
						int i = 0;
						int last = batchSize - 1;
						if (last >= i) {
							do {
								compressor.Add(ResolveLastIndex(extended, buffer[i]));
								i = i + 1;
							} while (i != last + 1);
						}
					}
					CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
					remapped = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
				} else {
					// maxSeen tracks the largest code written so the compacted bit width covers
					// it.
					int maxSeen = 0;
					while (reader.CanRead()) {
						int batchSize = reader.ReadBatch();
						int i = 0;
						int last = batchSize - 1;
						if (last >= i) {
							do {
								int index = ResolveLastIndex(extended, buffer[i]);
								compressor.Add(index);
								if (index > maxSeen) {
									maxSeen = index;
								}
								i = i + 1;
							} while (i != last + 1);
						}
					}
					remapped = ColumnVector.compactBuilderAndConvertToBitArray(maxSeen, compressor);
				}
				extendedVector = remapped;
				cells.contents = extended;
				resultVector = extendedVector;
			}
		} else {
			// Without nothing values the original vector is reused and slot 0 is not assigned
			// here, so it keeps Cell.Nothing.
			cells.contents = ArrayModule.Create(compressed.Vocabulary.Length, Cell.Nothing);
			resultVector = compressed.Vector;
		}
		// The range starts at 1, so slot 0, already settled above, is not recomputed. The
		// partitioner's ranges do not overlap, so each slot falls in at most one range.
		OrderablePartitioner<Tuple<int, int>> partitioner = Partitioner.Create(1, compressed.Vocabulary.Length);
		Parallel.ForEach(partitioner, new ColumnComputeContext(formula, token, sample, nothingMapsToNothing, cells).ComputeRange);
		// DeduplicateVocabulary receives the computed vocabulary, the vector chosen above and the
		// flag, and produces the returned column.
		return CompressedColumn.DeduplicateVocabulary(cells.contents, resultVector, nothingMapsToNothing.contents, true);
	}

	/// <summary>
	/// Handles a formula that reads exactly one field: it takes the single name in
	/// formula.MetaInfo.Fields and finds that field by ordinal name comparison, failing with the
	/// name if it is absent. The field's column is compressed first. A constant column needs only
	/// one evaluation, a compressed column goes to the vocabulary pass, and any other column kind
	/// fails.
	/// </summary>
	internal static ColumnBase BuildColumnForField(Dataset dataset, Formula formula, CancellationToken token) {
		int rowCount = dataset.Length;
		string fieldName = SetModule.ToList(formula.MetaInfo.Fields).Head;
		FSharpOption<int> found = ArrayModule.TryFindIndex(new FieldNameEquals(fieldName), dataset.Fields);
		int index;
		if (found == null) {
			index = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, int>, int>(new PrintfFormat<FSharpFunc<string, int>, Unit, string, int, string>("failed: %s")).Invoke(fieldName);
		} else {
			index = found.Value;
		}
		int fieldIndex = index;
		Field field = dataset.Fields[fieldIndex];
		ColumnBase column = Compression.compressColumn(true, token, field.Column);
		if (!(column is ConstantColumn)) {
			if (!(column is CompressedColumn)) {
				return Helper.systemfail<ColumnBase>(StringLookup.LookupString(-1667707438));
			}
		} else {
			// Every row holds the same value, so the result for row 0 is repeated across rowCount
			// rows.
			Cell value = formula.Execute.Invoke(0, dataset);
			return new ConstantColumn(rowCount, value);
		}
		return BuildCompressedColumn(formula, token, fieldIndex, field, column, null);
	}

	/// <summary>
	/// Compiles the expression against the dataset and returns the computed column, together with
	/// the parse warnings and a calculation-error warning if there is one. An empty dataset returns
	/// ConstantColumn.empty without parsing, so it yields no warnings.
	/// </summary>
	internal static Tuple<ColumnBase, string[]> EvaluateColumn(ActionBase action, string name, TypifiedExpression expression, EvaluationContext context, Dataset dataset) {
		if (dataset.Length > 0) {
			Formula formula;
			System.Collections.Generic.List<string> warnings = new System.Collections.Generic.List<string>();
			int rowCount;
			Tuple<Formula, string[]> parsed = ExpressionCompiler.ParseFormula(action, dataset, context.Model, expression);
			CancellationToken token;
			ColumnBase result;
			Cell[] cells;
			FSharpOption<string> warning;
			string[] parseWarnings = parsed.Item2;
			formula = parsed.Item1;
			warnings.AddRange(parseWarnings);
			rowCount = dataset.Length;
			token = context.CancellationToken;
			Cell value;
			OrderablePartitioner<Tuple<int, int>> partitioner;
			ColumnBase column;
			// Constant formulas are evaluated once at row 0 and repeated.
			if (formula.MetaInfo.IsConstant) {
				value = formula.Execute.Invoke(0, dataset);
				column = new ConstantColumn(rowCount, value);
			} else if (formula.MetaInfo.Fields.Count == 1 && formula.MetaInfo.IsDeterministic) {
				column = BuildColumnForField(dataset, formula, token);
			} else {
				// General path: the parallel ranges cover rows 0 to rowCount and evaluate each row
				// on its own into a shared cell array.
				cells = ArrayModule.ZeroCreate<Cell>(rowCount);
				partitioner = Partitioner.Create(0, rowCount);
				Parallel.ForEach(partitioner, new ColumnFillState(dataset, formula, token, cells).FillRange);
				column = new UncompressedColumn(cells);
			}
			result = column;
			// Checks the finished column for calculation errors; a Some result adds one warning
			// after the parse warnings.
			warning = Warnings.getCalculateErrorsWarning(action, result, name);
			if (warning != null) {
				FSharpOption<string> some = warning;
				warnings.Add(some.Value);
			}
			return new Tuple<ColumnBase, string[]>(result, warnings.ToArray());
		}
		return new Tuple<ColumnBase, string[]>(ConstantColumn.empty, System.Array.Empty<string>());
	}

	/// <summary>
	/// Evaluates one dependency layer: all names in it are built in parallel against the same
	/// dataset snapshot, so columns in one layer cannot see each other. The parallel map keeps
	/// input order, so warnings are appended in name order. The new fields are then appended to
	/// datasetRef so the next layer can read them, which means layers must be built in order.
	/// </summary>
	internal static Field[] BuildFieldsInParallel(ActionBase action, EvaluationContext context, Dictionary<string, TypifiedExpression> expressions, List<string> warnings, FSharpRef<Dataset> datasetRef, string[] names) {
		int i;
		string[][] fieldWarnings;
		Tuple<Field[], string[][]> unzipped;
		Field[] fields;
		Tuple<Field, string[]>[] built = ArrayModule.Parallel.Map(new FieldBuilder(action, context, expressions, datasetRef), names);
		unzipped = ArrayModule.Unzip(built);
		fieldWarnings = unzipped.Item2;
		fields = unzipped.Item1;
		if (fieldWarnings == null) {
			throw new ArgumentNullException(@"array");
		}
		i = 0;
		for (; i < fieldWarnings.Length; i = i + 1) {
			string[] items = fieldWarnings[i];
			warnings.AddRange(items);
		}
		// The shared dataset is replaced only after the whole layer is done, so every worker in
		// the layer reads the same snapshot.
		datasetRef.contents = new Dataset(ArrayModule.Append(datasetRef.contents.Fields, fields));
		return fields;
	}

	/// <summary>
	/// Orders column evaluation by dependency. Each name depends on the field names its expression
	/// reads, and non-expression kinds depend on nothing. The layered sort, given the existing
	/// names as its filter set, yields the layers; an unknown node throws with its name, and a
	/// cycle also throws. The fields come back concatenated layer by layer, not in request order.
	/// </summary>
	internal static Tuple<Field[], string[]> ResolveFieldsInOrder(ActionBase action, EvaluationContext context, Dataset dataset, NameExpressionPair[] pairs, FSharpList<string> existingNames) {
		if (pairs == null) {
			throw new ArgumentNullException(@"array");
		}

		int i;
		NameExpressionPair pair;
		var namedExpressions = new Tuple<string, TypifiedExpression>[pairs.Length];
		i = 0;
		for (; i < namedExpressions.Length; i = i + 1) {
			pair = pairs[i];
			namedExpressions[i] = new Tuple<string, TypifiedExpression>(pair.Name, pair.Expression);
		}

		// Dictionary.Add throws on a repeated name, so the names must be distinct by this point;
		// ApplyAddColumns sanitizes them first.
		Dictionary<string, TypifiedExpression> dictionary = new Dictionary<string, TypifiedExpression>(namedExpressions.Length);
		i = 0;
		for (; i < namedExpressions.Length; i = i + 1) {
			Tuple<string, TypifiedExpression> named = namedExpressions[i];
			dictionary.Add(named.Item1, named.Item2);
		}

		var dependencies = new Tuple<string, string[]>[pairs.Length];
		i = 0;
		for (; i < dependencies.Length; i = i + 1) {
			pair = pairs[i];
			string[] fieldNames;
			if (pair.Expression.Type == TypifiedExpressionType.Expression) {
				fieldNames = ArrayModule.OfList(FormulaModule.CollectFieldNames(pair.Expression.Value));
			} else {
				fieldNames = System.Array.Empty<string>();
			}
			dependencies[i] = new Tuple<string, string[]>(pair.Name, fieldNames);
		}

		HashSet<string> set = new HashSet<string>(existingNames);
		var sorted = Morph.FSContracts.Toposort.layeredToposortWithFilter(dependencies, set);
		Morph.FSContracts.Toposort.ToposortResult result = sorted;
		string[][] layers;
		if (result is Morph.FSContracts.Toposort.ToposortResult.UnknownNode) {
			Morph.FSContracts.Toposort.ToposortResult.UnknownNode unknown = (Morph.FSContracts.Toposort.ToposortResult.UnknownNode)result;
			string node = unknown.Node;
			string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("failed: %s")).Invoke(node);
			throw new Exception(message);
		}
		if (result.IsCycle) {
			throw new Exception(@"Cycle column dependencies. This should have been failed before.");
		}
		// Once both checks have passed, the result is cast to the Layers case; the cast throws for
		// any other case.
		layers = ((Morph.FSContracts.Toposort.ToposortResult.Layers)sorted).Value;
		List<string> warnings = new List<string>();
		// One dataset ref is threaded through all layers and grows as each layer finishes.
		FSharpRef<Dataset> datasetRef = new FSharpRef<Dataset>(dataset);
		if (layers == null) {
			throw new ArgumentNullException(@"array");
		}
		Field[][] fieldLayers = new Field[layers.Length][];
		i = 0;
		for (; i < fieldLayers.Length; i = i + 1) {
			fieldLayers[i] = BuildFieldsInParallel(action, context, dictionary, warnings, datasetRef, layers[i]);
		}
		return new Tuple<Field[], string[]>(ArrayModule.Concat(fieldLayers), warnings.ToArray());
	}

	/// <summary>
	/// Builds the warning text. With count 1 it names the single column. Otherwise it names the
	/// first and reports names.Length - 1 as the count, so names a and b give Column a was
	/// specified twice, ... (1 times given). Callers must pass at least one name.
	/// </summary>
	internal static string FormatNames(string[] names, int count) {
		string name;
		if (count == 1) {
			name = names[0];
			return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Failed to add column %s as it already exists")).Invoke(name) + ".";
		}
		name = names[0];
		int times = names.Length - 1;
		FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("Column %s was specified twice, columns can only be appended once (%d times given)"));
		return FSharpFunc<string, int>.InvokeFast(new CurriedFormatter(format), name, times) + ".";
	}

	/// <summary>
	/// Returns a closure that sanitizes a list of pairs, starting from the given accumulated pairs
	/// and taken names.
	/// </summary>
	internal static FSharpFunc<FSharpList<NameExpressionPair>, NameExpressionPair[]> CreateNameSanitizer(FSharpList<NameExpressionPair> pairs, FSharpList<string> names) {
		return new NameSanitizer(pairs, names);
	}

	/// <summary>
	/// Returns fields up to and including position, then inserted, then the fields after position.
	/// Both bounds are clamped: fields A, B, C with position 0 give A, inserted, B, C, and a
	/// position at or past the end puts inserted after all fields.
	/// </summary>
	internal static Field[] SpliceFields(Field[] inserted, Field[] fields, int position, Unit unit) {
		int start = position + 1;
		int clampedStart;
		if (start >= 0) {
			clampedStart = start;
		} else {
			clampedStart = 0;
		}
		int lastIndex = fields.Length - 1;
		int available = lastIndex - clampedStart + 1;
		int tailLength;
		if (available < 0) {
			tailLength = 0;
		} else {
			tailLength = available;
		}
		Field[] tail = new Field[tailLength];
		int i = 0;
		int last = tailLength - 1;
		if (last >= i) {
			do {
				tail[i] = fields[clampedStart + i];
				i = i + 1;
			} while (i != last + 1);
		}
		Field[] insertedAndTail = ArrayModule.Append(inserted, tail);
		int end;
		if (position < fields.Length) {
			end = position;
		} else {
			end = fields.Length - 1;
		}
		int headCount = end + 1;
		int headLength;
		if (headCount < 0) {
			headLength = 0;
		} else {
			headLength = headCount;
		}
		Field[] head = new Field[headLength];
		int j = 0;
		int headLast = headLength - 1;
		if (headLast >= j) {
			do {
				head[j] = fields[j];
				j = j + 1;
			} while (j != headLast + 1);
		}
		return ArrayModule.Append(head, insertedAndTail);
	}

	/// <summary>
	/// Adds the requested columns to the first input's dataset. Name clashes with existing columns
	/// are settled by ColumnExistsOption, and the kept names are sanitized against the existing
	/// ones. The fields are evaluated in dependency order, sorted back to request order and placed
	/// by the insert position.
	/// </summary>
	internal static ActionResult ApplyAddColumns(EvaluationContext context, AddColumnsAction action) {
		int i;
		NameExpressionPair[] pairs;
		string[] names;
		string name;
		Field[] addedFields, existingFields;
		Dataset input = ((action).FirstInput).Dataset;
		FSharpList<string> existingNames = input.FieldNames;
		System.Collections.Generic.List<string> warnings = new System.Collections.Generic.List<string>();
		NameExpressionPairCollection columns;
		string[] clashing;
		FSharpSet<string>[] referenceSets, references;
		FSharpFunc<string[], bool> nonEmpty;
		string[][] clashingReferences;
		FSharpList<NameExpressionPair> columnList;
		string message;
		FSharpSet<string> clashingSet;
		NameExpressionPair[] sanitized;
		Tuple<Field[], string[]> resolved;
		int afterIndex;
		FSharpSet<string> existingSet = new FSharpSet<string>(existingNames);
		columns = action.Columns;
		pairs = SeqModule.ToArray(columns);
		NameSetFilter existsFilter = new NameSetFilter(existingSet);
		if (pairs == null) {
			throw new ArgumentNullException(@"array");
		}
		names = new string[pairs.Length];
		FSharpFunc<string, bool> filter = existsFilter;
		i = 0;
		for (; i < names.Length; i = i + 1) {
			names[i] = pairs[i].Name;
		}
		// Requested names that already exist in the input.
		clashing = ArrayModule.Filter(filter, names);
		clashingSet = SetModule.OfArray(clashing);
		NonEmptyReferenceFilter nonEmptyFilter = NonEmptyReferenceFilter.Instance;
		if (pairs == null) {
			throw new ArgumentNullException(@"array");
		}
		references = new FSharpSet<string>[pairs.Length];
		nonEmpty = nonEmptyFilter;
		i = 0;
		string[][] filtered;
		NameExpressionPair pair;
		FSharpList<string> fieldNames;
		// Collects, for each requested column, the field names its expression reads; intersecting
		// these with the clashing names finds the clashing names that some expression references.
		for (; i < references.Length; i = i + 1) {
			pair = pairs[i];
			fieldNames = FormulaModule.CollectFieldNames(pair.Expression.Value);
			references[i] = new FSharpSet<string>(fieldNames);
		}
		referenceSets = references;
		if (referenceSets == null) {
			throw new ArgumentNullException(@"array");
		}
		clashingReferences = new string[referenceSets.Length][];
		i = 0;
		FSharpSet<string> referenced;
		for (; i < clashingReferences.Length; i = i + 1) {
			referenced = referenceSets[i];
			clashingReferences[i] = SetModule.ToArray(SetModule.Intersect(clashingSet, referenced));
		}
		filtered = ArrayModule.Filter(nonEmpty, clashingReferences);
		// These are the distinct clashing names referenced by at least one expression, and their
		// count feeds the warning text.
		names = ArrayModule.Distinct(ArrayModule.Concat(filtered));
		int referencedCount = names.Length;
		bool hasReferences = referencedCount > 0;
		columns = action.Columns;
		columnList = SeqModule.ToList(columns);
		FSharpList<NameExpressionPair> toAdd;
		if (clashing.Length > 0) {
			name = clashing[0];
			switch (action.ColumnExistsOption) {
			case ColumnExistsOption.Rename:
				// Rename still adds every column; the sanitizer below renames clashing ones.
				// The warning only fires when some expression references a clashing name.
				if (hasReferences) {
					warnings.Add(FormatNames(names, referencedCount));
				}
				toAdd = columnList;
				break;
			case ColumnExistsOption.DoNothing:
				// DoNothing drops the requested columns whose names clash, so the existing
				// columns are kept as they are.
				toAdd = ListModule.Filter(new ExcludedNameFilter(clashingSet), columnList);
				break;
			// Any other option fails on the first clashing name.
			default:
				message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Failed to add column %s as it already exists")).Invoke(name);
				throw new Exception(message);
			}
		} else {
			toAdd = columnList;
		}
		FSharpList<NameExpressionPair> selected = toAdd;
		// Each name is checked against the existing names and against the names chosen before it,
		// in request order.
		sanitized = CreateNameSanitizer(FSharpList<NameExpressionPair>.Empty, existingNames).Invoke(selected);
		resolved = ResolveFieldsInOrder(action, context, input, sanitized, existingNames);
		addedFields = resolved.Item1;
		string[] resolveWarnings = resolved.Item2;
		IDictionary<string, int> order;
		// Maps each sanitized name to its request position, and the sort puts the
		// dependency-ordered fields back in that order. With requests c, a, b resolved as a, b, c,
		// the indices 1, 2, 0 sort them back to c, a, b.
		Tuple<string, int>[] indexed = ArrayModule.MapIndexed(NameIndexMapper.Instance, sanitized);
		order = ExtraTopLevelOperators.CreateDictionary(indexed);
		ArrayModule.SortInPlaceWith(new IndexOrderComparer(order), addedFields);
		// Clash warnings come before evaluation warnings.
		warnings.AddRange(resolveWarnings);
		existingFields = input.Fields;
		name = action.InsertPosition.AfterColumnName;
		Field[] resultFields;
		switch (action.InsertPosition.Position) {
		case ColumnPosition.Rightmost:
			resultFields = ArrayModule.Append(existingFields, addedFields);
			break;
		case ColumnPosition.Leftmost:
			resultFields = ArrayModule.Append(addedFields, existingFields);
			break;
		case ColumnPosition.AfterColumn:
			// Finds the anchor by ordinal name; a missing anchor fails the action.
			afterIndex = Array.FindIndex<Field>(existingFields, new FieldNameMatcher(name).Matches);
			if (afterIndex < 0) {
				message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Column %s (target of position specifier) does not exist")).Invoke(name);
				throw new Exception(message);
			}
			resultFields = SpliceFields(addedFields, existingFields, afterIndex, null);
			break;
		default:
			throw new Exception("Unexpected position specifier");
		}
		return new ActionResult(resultFields, warnings.ToArray(), System.Array.Empty<Warning>(), null);
	}

	/// <summary>
	/// Replaces the fields named in the action with newly evaluated columns. Properties supply the
	/// source dataset and the fields to walk. Each expression is evaluated against that dataset, so
	/// replacements do not see each other's results. After the map, every field name is struck from
	/// the pending map; any name left over matched no field and fails the action.
	/// </summary>
	internal static ActionResult ApplyReplaceColumns(EvaluationContext context, ReplaceColumnsAction action) {
		int i;
		FSharpRef<FSharpMap<string, TypifiedExpression>> pending;
		Field[] fields;
		Tuple<Field, string[]>[] mapped;
		Field[] resultFields;
		Tuple<Dataset, Field[], int> properties = action.Properties;
		Dataset dataset = properties.Item1;
		fields = properties.Item2;
		NameExpressionPairCollection columns = action.Columns;
		// If a name appears twice, the map keeps the later expression.
		pending = new FSharpRef<FSharpMap<string, TypifiedExpression>>(MapModule.OfSeq(SeqModule.Map(PairToTupleMapper.Instance, columns)));
		FSharpFunc<Field, Tuple<Field, string[]>> mapper = new ReplacedFieldMapper(context, action, dataset, pending);
		// The parallel map must finish before the removal loop below, because the mapper looks up
		// names in this same pending map.
		mapped = ArrayModule.Parallel.Map(mapper, fields);
		if (fields == null) {
			throw new ArgumentNullException(@"array");
		}
		i = 0;
		Field field;
		for (; i < fields.Length; i = i + 1) {
			field = fields[i];
			// Removing a name that is not present leaves the map unchanged.
			pending.contents = pending.contents.Remove(field.Name);
		}
		if (pending.contents.IsEmpty) {
			if (mapped == null) {
				throw new ArgumentNullException(@"array");
			}
			resultFields = new Field[mapped.Length];
			i = 0;
			for (; i < resultFields.Length; i = i + 1) {
				resultFields[i] = mapped[i].Item1;
			}
			// Warnings are flattened in field order.
			return new ActionResult(resultFields, ArrayModule.Collect(ReferenceListSelector.Instance, mapped), System.Array.Empty<Warning>(), null);
		}
		FSharpFunc<string, ActionResult> fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, ActionResult>, ActionResult>(new PrintfFormat<FSharpFunc<string, ActionResult>, Unit, string, ActionResult, string>("Unknown column %s"));
		// F# maps enumerate in key order, so the error names the smallest leftover key.
		KeyValuePair<string, TypifiedExpression> unknown = SeqModule.Head(pending.contents);
		return fail.Invoke(unknown.Key);
	}

	[Serializable]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed partial class ColumnFillState {
		/// <summary>
		/// Holds what each parallel range of the per-row path needs; Cells is the single output
		/// array shared by all ranges, which cover disjoint row spans.
		/// </summary>
		public Dataset SourceDataset;

		public Formula Formula;

		public CancellationToken Token;

		public Cell[] Cells;

		public ColumnFillState(Dataset sourceDataset, Formula formula, CancellationToken token, Cell[] cells) {
			SourceDataset = sourceDataset;
			Formula = formula;
			Token = token;
			Cells = cells;
		}
	}

	/// <summary>
	/// Builds one added field by name: it looks up the expression, evaluates it against the dataset
	/// currently in DatasetRef, and wraps the column in a new field with no width or format. A name
	/// missing from Expressions throws.
	/// </summary>
	[Serializable]
	internal sealed class FieldBuilder : FSharpFunc<string, Tuple<Field, string[]>> {
		public ActionBase Action;
		public EvaluationContext Context;
		public Dictionary<string, TypifiedExpression> Expressions;
		public FSharpRef<Dataset> DatasetRef;

		[DebuggerNonUserCode]
		internal FieldBuilder(ActionBase action, EvaluationContext context, Dictionary<string, TypifiedExpression> expressions, FSharpRef<Dataset> datasetRef) {
			Action = action;
			Context = context;
			Expressions = expressions;
			DatasetRef = datasetRef;
		}

		public override Tuple<Field, string[]> Invoke(string name) {
			TypifiedExpression expression = Expressions[name];
			Tuple<ColumnBase, string[]> evaluated = EvaluateColumn(Action, name, expression, Context, DatasetRef.contents);
			string[] warnings = evaluated.Item2;
			ColumnBase column = evaluated.Item1;
			int? width = default(int?);
			ColumnFormat? format = default(ColumnFormat?);
			return new Tuple<Field, string[]>(Action.NewField(name, column, null, width, format), warnings);
		}
	}

	/// <summary>
	/// Selects the warnings half of a field-and-warnings pair, for flattening with Collect.
	/// </summary>
	[Serializable]
	internal sealed class ReferenceListSelector : FSharpFunc<Tuple<Field, string[]>, string[]> {
		[DebuggerNonUserCode]
		internal ReferenceListSelector() {
		}

		internal static readonly ReferenceListSelector Instance = new ReferenceListSelector();

		public override string[] Invoke(Tuple<Field, string[]> item) {
			return item.Item2;
		}
	}

	/// <summary>
	/// Recursive sanitizer: Pairs accumulates the renamed pairs newest first, and Names holds every
	/// name taken so far. Each step sanitizes the head's name against Names, pushes the result onto
	/// both accumulators and recurses on the tail. The empty list returns Pairs reversed, so the
	/// output keeps input order. Recursion depth equals the list length.
	/// </summary>
	[Serializable]
	internal sealed class NameSanitizer : FSharpFunc<FSharpList<NameExpressionPair>, NameExpressionPair[]> {
		public FSharpList<NameExpressionPair> Pairs;

		public FSharpList<string> Names;

		[DebuggerNonUserCode]
		internal NameSanitizer(FSharpList<NameExpressionPair> pairs, FSharpList<string> names) {
			Pairs = pairs;
			Names = names;
		}

		public override NameExpressionPair[] Invoke(FSharpList<NameExpressionPair> remaining) {
			// An F# list is empty exactly when its tail is null.
			if (remaining.TailOrNull != null) {
			} else {
				return ListExt.toRevArray(Pairs);
			}
			FSharpList<NameExpressionPair> list = remaining;
			FSharpList<NameExpressionPair> tail = list.TailOrNull;
			NameExpressionPair head = list.HeadOrDefault;
			string name = MorphUtil.SanitizeColumnName(head.Name, Names);
			return CreateNameSanitizer(FSharpList<NameExpressionPair>.Cons(new NameExpressionPair(name, head.Expression.Value, head.Expression.Type), Pairs), FSharpList<string>.Cons(name, Names)).Invoke(tail);
		}
	}

	/// <summary>
	/// Keeps pairs whose names are not in the excluded set.
	/// </summary>
	[Serializable]
	internal sealed class ExcludedNameFilter : FSharpFunc<NameExpressionPair, bool> {
		public FSharpSet<string> ExcludedNames;

		[DebuggerNonUserCode]
		internal ExcludedNameFilter(FSharpSet<string> excludedNames) {
			ExcludedNames = excludedNames;
		}

		public override bool Invoke(NameExpressionPair pair) {
			return !ExcludedNames.Contains(pair.Name);
		}
	}

	/// <summary>
	/// Orders fields by the index looked up for each name; a name absent from Indices throws.
	/// </summary>
	[Serializable]
	internal sealed class IndexOrderComparer : OptimizedClosures.FSharpFunc<Field, Field, int> {
		public IDictionary<string, int> Indices;

		[DebuggerNonUserCode]
		internal IndexOrderComparer(IDictionary<string, int> indices) {
			Indices = indices;
		}

		public override int Invoke(Field left, Field right) {
			int leftIndex = Indices[left.Name];
			int rightIndex = Indices[right.Name];
			// Yields -1, 0 or 1; indices 2 and 5 give 0 - 1 = -1.
			return (leftIndex > rightIndex ? 1 : 0) - (leftIndex < rightIndex ? 1 : 0);
		}
	}

	/// <summary>
	/// Evaluates a replacement for a field named in Replacements, keeping the field's meta column,
	/// and returns any other field unchanged with no warnings. Every call reads the same shared
	/// map, so matching is by exact name.
	/// </summary>
	[Serializable]
	internal sealed class ReplacedFieldMapper : FSharpFunc<Field, Tuple<Field, string[]>> {
		public EvaluationContext Context;

		public ReplaceColumnsAction Action;

		public Dataset Dataset;

		public FSharpRef<FSharpMap<string, TypifiedExpression>> Replacements;

		[DebuggerNonUserCode]
		internal ReplacedFieldMapper(EvaluationContext context, ReplaceColumnsAction action, Dataset dataset, FSharpRef<FSharpMap<string, TypifiedExpression>> replacements) {
			Context = context;
			Action = action;
			Dataset = dataset;
			Replacements = replacements;
		}

		public override Tuple<Field, string[]> Invoke(Field field) {
			FSharpOption<TypifiedExpression> found = Replacements.contents.TryFind(field.Name);
			if (found == null) {
			} else {
				FSharpOption<TypifiedExpression> some = found;
				TypifiedExpression expression = some.Value;
				Tuple<ColumnBase, string[]> evaluated = EvaluateColumn(Action, field.Name, expression, Context, Dataset);
				string[] warnings = evaluated.Item2;
				ColumnBase column = evaluated.Item1;
				return new Tuple<Field, string[]>(Action.InvolvedField(field.Name, column, field.MetaColumn), warnings);
			}
			return new Tuple<Field, string[]>(field, System.Array.Empty<string>());
		}
	}

	/// <summary>
	/// Ordinal, case-sensitive name match used to find the formula's single field.
	/// </summary>
	[Serializable]
	internal sealed class FieldNameEquals : FSharpFunc<Field, bool> {
		public string Name;

		[DebuggerNonUserCode]
		internal FieldNameEquals(string name) {
			Name = name;
		}

		public override bool Invoke(Field field) {
			return string.Equals(field.Name, Name);
		}
	}

	[Serializable]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed partial class ColumnComputeContext {
		/// <summary>
		/// Carries into each vocabulary range the formula, token and sample dataset, plus the flag
		/// and cell refs shared by all ranges.
		/// </summary>
		public Formula Formula;

		public CancellationToken Token;

		public Dataset Dataset;

		public FSharpRef<bool> Flag;

		public FSharpRef<Cell[]> Cells;

		public ColumnComputeContext(Formula formula, CancellationToken token, Dataset dataset, FSharpRef<bool> flag, FSharpRef<Cell[]> cells) {
			Formula = formula;
			Token = token;
			Dataset = dataset;
			Flag = flag;
			Cells = cells;
		}
	}

	/// <summary>
	/// Turns a pair into a name-expression tuple for building the pending replacement map.
	/// </summary>
	[Serializable]
	internal sealed class PairToTupleMapper : FSharpFunc<NameExpressionPair, Tuple<string, TypifiedExpression>> {
		[DebuggerNonUserCode]
		internal PairToTupleMapper() {
		}

		internal static readonly PairToTupleMapper Instance = new PairToTupleMapper();

		public override Tuple<string, TypifiedExpression> Invoke(NameExpressionPair pair) {
			return new Tuple<string, TypifiedExpression>(pair.Name, pair.Expression);
		}
	}

	/// <summary>
	/// True for non-empty arrays; keeps only the columns whose expressions reference a clashing
	/// name.
	/// </summary>
	[Serializable]
	internal sealed class NonEmptyReferenceFilter : FSharpFunc<string[], bool> {
		[DebuggerNonUserCode]
		internal NonEmptyReferenceFilter() {
		}

		internal static readonly NonEmptyReferenceFilter Instance = new NonEmptyReferenceFilter();

		public override bool Invoke(string[] names) {
			return names.Length > 0;
		}
	}

	/// <summary>
	/// True for names already in the set; picks out requested names that clash with existing
	/// columns.
	/// </summary>
	[Serializable]
	internal sealed class NameSetFilter : FSharpFunc<string, bool> {
		public FSharpSet<string> Names;

		[DebuggerNonUserCode]
		internal NameSetFilter(FSharpSet<string> names) {
			Names = names;
		}

		public override bool Invoke(string name) {
			return Names.Contains(name);
		}
	}

	/// <summary>
	/// Splits the two-argument warning format: given a name, it returns a FormatForwarder that then
	/// takes the count.
	/// </summary>
	[Serializable]
	internal sealed class CurriedFormatter : FSharpFunc<string, FSharpFunc<int, string>> {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<string, FSharpFunc<int, string>> Inner;

		[DebuggerNonUserCode]
		internal CurriedFormatter(FSharpFunc<string, FSharpFunc<int, string>> inner) {
			Inner = inner;
		}

		public override FSharpFunc<int, string> Invoke(string name) {
			FSharpFunc<int, string> next = Inner.Invoke(name);
			return new FormatForwarder(next);
		}
	}

	/// <summary>
	/// Pairs each sanitized name with its position to build the request-order table.
	/// </summary>
	[Serializable]
	internal sealed class NameIndexMapper : OptimizedClosures.FSharpFunc<int, NameExpressionPair, Tuple<string, int>> {
		[DebuggerNonUserCode]
		internal NameIndexMapper() {
		}

		internal static readonly NameIndexMapper Instance = new NameIndexMapper();

		public override Tuple<string, int> Invoke(int index, NameExpressionPair pair) {
			return new Tuple<string, int>(pair.Name, index);
		}
	}

	/// <summary>
	/// Passes the count on to the partly applied format.
	/// </summary>
	[Serializable]
	internal sealed class FormatForwarder : FSharpFunc<int, string> {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<int, string> Inner;

		[DebuggerNonUserCode]
		internal FormatForwarder(FSharpFunc<int, string> inner) {
			Inner = inner;
		}

		public override string Invoke(int value) {
			return Inner.Invoke(value);
		}
	}

	/// <summary>
	/// Ordinal name match used to find the anchor column for AfterColumn.
	/// </summary>
	[Serializable]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class FieldNameMatcher {
		public string Name;

		public FieldNameMatcher(string name) {
			Name = name;
		}

		internal bool Matches(Field field) {
			return string.Equals(field.Name, Name);
		}
	}
}
