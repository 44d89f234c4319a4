/*
 * Adds a new column to a dataset by running a regular expression over the text of a source column.
 * ExecuteRegExpAction builds the Regex and a per-row fallback function from the action's settings.
 * It then either maps each row to its first match, which keeps the row count, or calls
 * ApplyRegExpColumn. ApplyRegExpColumn emits a cell for each match or group and records the source
 * row of each cell, so the existing fields can be re-selected to line up. The nested mapper
 * classes are F# function objects used as those fallbacks and mappings. FileInfoColumns fills
 * column builders with properties of the files in a directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using GroupCollection = System.Text.RegularExpressions.GroupCollection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Ntfy;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static class RegExpColumnActions
{
	/// <summary>
	/// Every cell added to cb is paired with a Cons of its source row index, so the new column and
	/// the selected rows always have equal length. Example: if row 0 has two matches and row 1
	/// none, the indices reverse to [0,0,1], so row 0 appears twice and row 1 once with its
	/// fallback cell.
	/// </summary>
	internal static Field[] ApplyRegExpColumn(RegExpAction caption, Field[] flds, CancellationToken ct, string newFN,
	                                          Field fld, Regex rgx, FSharpFunc<int, Cell> defValue, Unit unit)
	{
		ColumnBuilder cb = new ColumnBuilder(newFN);
		// Cons prepends, so selector holds indices newest first until it is reversed below.
		FSharpList<int> selector = FSharpList<int>.Empty;

		int i = 0;
		while (i < fld.Length)
		{
			// Cancellation is checked once per source row.
			ct.ThrowIfCancellationRequested();
			Cell oldValue = fld[i];
			MatchCollection m = rgx.Matches(oldValue.Content);
			int count = m.Count;
			if (count > 0)
			{
				switch (caption.CaptureMode)
				{
					// Each whole match becomes its own output row.
					case RegExpCaptureMode.MatchesOnly:
					{
						int j = 0;
						while (j <= count - 1)
						{
							Cell newValue = Cell.New(m[j].Value);
							cb.Add(newValue);
							selector = FSharpList<int>.Cons(i, selector);
							j = j + 1;
						}
						break;
					}
					// Group 0 is the whole match, so k starts at 1 and only capture groups are
					// emitted.
					case RegExpCaptureMode.GroupsOnly:
					{
						int j = 0;
						while (j <= count - 1)
						{
							GroupCollection gc = m[j].Groups;
							if (gc.Count > 1)
							{
								bool foundInGroup = false;
								int k = 1;
								while (k < gc.Count)
								{
									if (gc[k].Success)
									{
										foundInGroup = true;
										Cell newValue = Cell.New(gc[k].Value);
										cb.Add(newValue);
										selector = FSharpList<int>.Cons(i, selector);
									}
									k = k + 1;
								}
								// If no capture group succeeded in this match, one fallback cell
								// still keeps a row for it. Example: pattern (a)|(b) on "b" gives
								// group 1 failed and group 2 "b", so one cell "b" and no fallback.
								if (!foundInGroup)
								{
									Cell newValue = defValue.Invoke(i);
									cb.Add(newValue);
									selector = FSharpList<int>.Cons(i, selector);
								}
							}
							else
							{
								// The pattern has no capture groups, so every match yields the
								// fallback value instead of text.
								Cell newValue = defValue.Invoke(i);
								cb.Add(newValue);
								selector = FSharpList<int>.Cons(i, selector);
							}
							j = j + 1;
						}
						break;
					}
					// The whole match (group 0, always successful) comes first, then each
					// successful capture group, so every match adds at least one row.
					case RegExpCaptureMode.MatchesAndGroups:
					{
						int j = 0;
						while (j <= count - 1)
						{
							GroupCollection gc = m[j].Groups;
							int k = 0;
							while (k < gc.Count)
							{
								if (gc[k].Success)
								{
									Cell newValue = Cell.New(gc[k].Value);
									cb.Add(newValue);
									selector = FSharpList<int>.Cons(i, selector);
								}
								k = k + 1;
							}
							j = j + 1;
						}
						break;
					}
					default:
						Helper.systemfail<Unit>("Unexpected RegExpCaptureMode value");
						break;
				}
			}
			else
			{
				// A row with no match still produces exactly one row, holding the fallback, so no
				// source row is dropped.
				Cell newValue = defValue.Invoke(i);
				cb.Add(newValue);
				selector = FSharpList<int>.Cons(i, selector);
			}

			i = i + 1;
		}

		Field newField = caption.NewField(newFN, cb.ToField().Column, null, default(int?), default(ColumnFormat?));
		// Reversing restores ascending row order to match the order in which cells were added to
		// cb.
		int[] newRI = ListExt.toRevArray<int>(selector);

		// SelectRows repeats or keeps each existing row as listed in newRI, so the appended field
		// lines up row for row.
		return DatasetModule.AppendField(newField, DatasetModule.SelectRows(newRI, ct, flds));
	}

	internal static ActionResult ExecuteRegExpAction(EvaluationContext ec, RegExpAction ac)
	{
		Tuple<Dataset, Field[], int> properties = ac.Properties;
		Dataset ds = properties.Item1;
		Field[] flds = properties.Item2;

		CancellationToken ct = ec.CancellationToken;
		List<string> ws = new List<string>();

		string fldName = ac.ColumnName;
		// The pattern text is resolved through the model parameters, not taken literally from the
		// action.
		string pattern = ac.RegExp.GetTextValue(ec.Model.Parameters, ac.FirstInput, false);
		string newFldName = ac.NewColumnName;
		Field colOpt = DatasetModule.TrySelectField(fldName, flds);
		// Compiled is always set; IgnoreCase is added only for case-insensitive actions.
		RegexOptions regexOptions = RegexOptions.Compiled;
		if (ac.IsCaseInsensitive)
		{
			regexOptions = regexOptions | RegexOptions.IgnoreCase;
		}
		Regex rgx = new Regex(pattern, regexOptions);

		// The default-value formula is parsed whatever the no-match option, and its warnings are
		// returned with the result.
		Tuple<Formula, string[]> parsed = ExpressionCompiler.ParseFormula(ac, ds, ec.Model, ac.DefaultValue);
		Formula defFormula = parsed.Item1;
		string[] warnings = parsed.Item2;

		ws.AddRange(warnings);

		FSharpFunc<int, Cell> defValue;
		switch (ac.ValueNotFoundOption)
		{
			case NoMatchOption.KeepOriginal:
				// The fallback returns the source column's own cell at the same row index, so
				// unmatched rows keep their original value.
				defValue = new ColumnCellMapper(colOpt.Column);
				break;

			case NoMatchOption.UseDefault:
				// A constant formula is evaluated once, at row 0, and the same cell is reused for
				// every row.
				if (defFormula.MetaInfo.IsConstant)
				{
					Cell c = defFormula.Execute.Invoke(0, ds);
					defValue = new ConstantCellMapper(c);
				}
				else
				{
					// A non-constant formula is evaluated again for each row index that needs a
					// fallback.
					defValue = new FormulaCellMapper(ds, defFormula);
				}
				break;

			case NoMatchOption.MakeEmpty:
			// MakeEmpty and any unlisted option both give an empty Cell.Nothing.
			default:
				defValue = EmptyCellMapper.Instance;
				break;
		}

		Field[] newFlds;
		switch (ac.Mode)
		{
			case RegExpMode.FirstMatch:
			{
				// First-match mode keeps the row count unchanged: only the first match per row is used,
				// and the field is appended without selecting rows.
				FSharpFunc<int, FSharpFunc<Cell, Cell>> fs = new RegExpMatchMapper(ct, rgx, defValue);
				UncompressedColumn column = new UncompressedColumn(FieldModule.mapToArrayI<Cell>(fs, colOpt));
				newFlds = DatasetModule.AppendField(new Field(newFldName, column), flds);
				break;
			}

			case RegExpMode.AllMatches:
				// Here the row count of the result can grow or stay the same, as traced in
				// ApplyRegExpColumn.
				newFlds = ApplyRegExpColumn(ac, flds, ct, newFldName, colOpt, rgx, defValue, null);
				break;

			default:
				throw new Exception(StringLookup.LookupString(-1667737956));
		}

		return new ActionResult(newFlds, ws.ToArray(), Array.Empty<Warning>(), null);
	}

	/// <summary>
	/// Takes a row index and the old cell and returns the first match's text, or the fallback for
	/// that row when nothing matches.
	/// </summary>
	[Serializable]
	internal sealed class RegExpMatchMapper : OptimizedClosures.FSharpFunc<int, Cell, Cell>
	{
		public CancellationToken Token;

		public Regex Pattern;

		public FSharpFunc<int, Cell> Fallback;

		internal RegExpMatchMapper(CancellationToken token, Regex pattern, FSharpFunc<int, Cell> fallback)
		{
			Token = token;
			Pattern = pattern;
			Fallback = fallback;
		}

		public override Cell Invoke(int i, Cell oldValue)
		{
			// Cancellation is checked per cell, since the mapping runs over the whole column.
			Token.ThrowIfCancellationRequested();
			Match m = Pattern.Match(oldValue.Content);
			if (m.Success)
			{
				return Cell.New(m.Value);
			}
			return Fallback.Invoke(i);
		}
	}

	/// <summary>
	/// Ignores the row index and returns the same cell every time.
	/// </summary>
	[Serializable]
	internal sealed class ConstantCellMapper : FSharpFunc<int, Cell>
	{
		public Cell Cell;

		internal ConstantCellMapper(Cell cell)
		{
			Cell = cell;
		}

		public override Cell Invoke(int i)
		{
			return Cell;
		}
	}

	/// <summary>
	/// Evaluates the formula against the captured dataset at the requested row.
	/// </summary>
	[Serializable]
	internal sealed class FormulaCellMapper : FSharpFunc<int, Cell>
	{
		public Dataset Dataset;

		public Formula Formula;

		internal FormulaCellMapper(Dataset dataset, Formula formula)
		{
			Dataset = dataset;
			Formula = formula;
		}

		public override Cell Invoke(int i)
		{
			return Formula.Execute.Invoke(i, Dataset);
		}
	}

	[Serializable]
	internal sealed class ColumnCellMapper : FSharpFunc<int, Cell>
	{
		/// <summary>
		/// Reads row i of the captured source column.
		/// </summary>
		public ColumnBase Column;

		internal ColumnCellMapper(ColumnBase column)
		{
			Column = column;
		}

		public override Cell Invoke(int i)
		{
			return Column.GetItem(i);
		}
	}

	[Serializable]
	internal sealed class EmptyCellMapper : FSharpFunc<int, Cell>
	{
		/// <summary>
		/// One shared instance serves every action, since the mapper holds no state.
		/// </summary>
		internal static readonly EmptyCellMapper Instance = new EmptyCellMapper();

		internal EmptyCellMapper()
		{
		}

		public override Cell Invoke(int i)
		{
			return Cell.Nothing;
		}
	}
}

internal static class FileInfoColumns
{
	/// <summary>
	/// Appends exactly one cell to every builder per file, so all builders grow in step, one row
	/// per file.
	/// </summary>
	[Serializable]
	internal sealed class FileColumnFiller : FSharpFunc<FileInfo, Unit>
	{
		public CancellationToken Token;

		public Tuple<FileColumn, ColumnBuilder>[] Columns;

		internal FileColumnFiller(CancellationToken token, Tuple<FileColumn, ColumnBuilder>[] columns)
		{
			Token = token;
			Columns = columns;
		}

		public override Unit Invoke(FileInfo file)
		{
			Token.ThrowIfCancellationRequested();
			if (Columns == null)
			{
				throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
			}
			for (int i = 0; i < Columns.Length; i = i + 1)
			{
				Tuple<FileColumn, ColumnBuilder> pair = Columns[i];
				FileColumn column = pair.Item1;
				ColumnBuilder builder = pair.Item2;
				Cell cell;
				switch (column)
				{
					case FileColumn.FileNameWithPath:
						cell = Cell.NewText(file.FullName);
						break;
					case FileColumn.FileName:
						cell = Cell.NewText(file.Name);
						break;
					case FileColumn.FileExtension:
						cell = Cell.NewText(file.Extension);
						break;
					case FileColumn.Size:
						// File size in bytes, stored as a number.
						cell = Cell.NewNumber(Convert.ToDecimal(file.Length));
						break;
					case FileColumn.DateCreated:
						// Dates become OLE Automation numbers: days since 30 December 1899, with
						// the time of day as the fraction.
						cell = Cell.NewNumber(Convert.ToDecimal(file.CreationTime.ToOADate()));
						break;
					case FileColumn.DateModified:
						cell = Cell.NewNumber(Convert.ToDecimal(file.LastWriteTime.ToOADate()));
						break;
					case FileColumn.ReadOnly:
						cell = Cell.NewBoolean(file.IsReadOnly);
						break;
					case FileColumn.DateLastAccessed:
						cell = Cell.NewNumber(Convert.ToDecimal(file.LastAccessTime.ToOADate()));
						break;
					default:
						cell = Helper.systemfail<Cell>(StringLookup.LookupString(-1667709698));
						break;
				}
				builder.Add(cell);
			}
			return null;
		}
	}

	/// <summary>
	/// Runs the file action on each file directly inside the directory; EnumerateFiles with no
	/// arguments does not descend into subdirectories.
	/// </summary>
	[Serializable]
	internal sealed class DirectoryFilesIterator : FSharpFunc<DirectoryInfo, Unit>
	{
		public FSharpFunc<FileInfo, Unit> FileAction;

		internal DirectoryFilesIterator(FSharpFunc<FileInfo, Unit> fileAction)
		{
			FileAction = fileAction;
		}

		public override Unit Invoke(DirectoryInfo directory)
		{
			SeqModule.Iterate<FileInfo>(FileAction, directory.EnumerateFiles());
			return null;
		}
	}
}
