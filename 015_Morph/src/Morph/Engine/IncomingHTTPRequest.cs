/*
 * Turns a captured incoming HTTP request into the result fields of an IncomingHttpRequestAction.
 * Run and ReadRequest start their async work by passing closure objects that carry the context,
 * action and builder to TplPrimitives.runAsTask, and continuation objects hold the pending
 * awaiters. ToResult maps an absent request to an empty result and sends a present one through
 * BuildResult. BuildResult reads the container's named records and joins one body field, the
 * renamed known items, the plain items and the headers into one field array, with MakeField
 * building each item and header column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
	[CompilationMapping(SourceConstructFlags.Module)]
	internal static partial class IncomingHTTPRequest
	{
		[Serializable]
		internal sealed partial class RunClosure : FSharpFunc<Unit, Ply<ActionResult>>
		{
			public EvaluationContext context;

			public IncomingHttpRequestAction action;

			[DebuggerNonUserCode]
			internal RunClosure(EvaluationContext context, IncomingHttpRequestAction action)
			{
				this.context = context;
				this.action = action;
			}
		}

		[Serializable]
		internal sealed partial class RunContinuation : FSharpFunc<Unit, Ply<ActionResult>>
		{
			public IncomingHttpRequestAction action;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<FSharpOption<IncomingRequestContainer>> awt;

			[DebuggerNonUserCode]
			internal RunContinuation(IncomingHttpRequestAction action, TaskAwaiter<FSharpOption<IncomingRequestContainer>> awt)
			{
				this.action = action;
				this.awt = awt;
			}
		}

		[Serializable]
		internal sealed partial class ReadRequestClosure : FSharpFunc<Unit, Ply<FSharpOption<IncomingRequestContainer>>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public EvaluationContext context;

			public IRunSessionInputContainerBuilder builder;

			[DebuggerNonUserCode]
			internal ReadRequestClosure(EvaluationContext context, IRunSessionInputContainerBuilder builder)
			{
				this.context = context;
				this.builder = builder;
			}
		}

		[Serializable]
		internal sealed partial class ReadRequestContinuation : FSharpFunc<Unit, Ply<FSharpOption<IncomingRequestContainer>>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<IncomingRequestContainer> awt;

			[DebuggerNonUserCode]
			internal ReadRequestContinuation(TaskAwaiter<IncomingRequestContainer> awt)
			{
				this.awt = awt;
			}
		}

		/// <summary>
		/// Maps every item with no filtering: the item's own name becomes the column name and its
		/// optional value becomes the single cell.
		/// </summary>
		[Serializable]
		internal sealed class InputItemToField : FSharpFunc<RunSessionInputValueItem, Field>
		{
			internal static readonly InputItemToField Instance = new InputItemToField();

			[DebuggerNonUserCode]
			internal InputItemToField()
			{
			}

			public override Field Invoke(RunSessionInputValueItem item)
			{
				return IncomingHTTPRequest.MakeField(item.Name, item.Value);
			}
		}

		/// <summary>
		/// Keeps only items whose name is a key of FieldNames and renames the column to the mapped
		/// value. Returning null is F# None, which makes SeqModule.Choose drop the item.
		/// </summary>
		[Serializable]
		internal sealed class KnownItemToField : FSharpFunc<RunSessionInputValueItem, FSharpOption<Field>>
		{
			internal static readonly KnownItemToField Instance = new KnownItemToField();

			[DebuggerNonUserCode]
			internal KnownItemToField()
			{
			}

			public override FSharpOption<Field> Invoke(RunSessionInputValueItem item)
			{
				string value;
				if (IncomingHTTPRequest.FieldNames.TryGetValue(item.Name, out value))
				{
					return FSharpOption<Field>.Some(IncomingHTTPRequest.MakeField(value, item.Value));
				}
				return null;
			}
		}

		/// <summary>
		/// Same mapping as InputItemToField, used for the header record so headers keep their own
		/// names.
		/// </summary>
		[Serializable]
		internal sealed class HeaderToField : FSharpFunc<RunSessionInputValueItem, Field>
		{
			internal static readonly HeaderToField Instance = new HeaderToField();

			[DebuggerNonUserCode]
			internal HeaderToField()
			{
			}

			public override Field Invoke(RunSessionInputValueItem header)
			{
				return IncomingHTTPRequest.MakeField(header.Name, header.Value);
			}
		}

		/// <summary>
		/// A one-element sequence that yields requestBody.ToField() once and then ends.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.Closure)]
		[Serializable]
		[SpecialName]
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		internal sealed class BodySequence : GeneratedSequenceBase<Field>
		{
			public ColumnBuilder requestBody;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int pc;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public Field current;

			public BodySequence(ColumnBuilder requestBody, int pc, Field current)
			{
				this.requestBody = requestBody;
				this.pc = pc;
				this.current = current;
			}

			/// <summary>
			/// State steps: pc 0 sets current and moves to 1 (returns 1, an element is ready), pc 1
			/// moves to 2 and returns 0 (end), and pc 2 stays ended. Close jumps straight to 2.
			/// </summary>
			public override int GenerateNext(ref IEnumerable<Field> next)
			{
				switch (pc)
				{
					case 1:
						{
							pc = 2;
							current = null;
							return 0;
						}
					case 2:
						{
							current = null;
							return 0;
						}
					default:
						{
							pc = 1;
							// ToField runs when the element is pulled, not when the sequence is
							// built, so each fresh enumeration calls it again on the same builder.
							current = requestBody.ToField();
							return 1;
						}
				}
			}

			public override void Close()
			{
				pc = 2;
			}

			public override bool CheckClose
			{
				get
				{
					return false;
				}
			}

			public override Field LastGenerated
			{
				[DebuggerNonUserCode]
				get
				{
					return current;
				}
			}

			[DebuggerNonUserCode]
			public override IEnumerator<Field> GetFreshEnumerator()
			{
				// Starts at pc 0 with no current element, so every new enumerator yields the body
				// once.
				return new BodySequence(requestBody, 0, null);
			}
		}

		[CompilationMapping(SourceConstructFlags.Value)]
		internal static Type ActionType
		{
			get
			{
				return typeof(IncomingHttpRequestAction);
			}
		}

		/// <summary>
		/// The first argument is the column name, not a value. Example: name "a" with None gives
		/// column "a" holding one empty cell via AddNothing, and Some "x" gives one text cell "x".
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static Field MakeField(string val, FSharpOption<string> optValue)
		{
			ColumnBuilder obj = new ColumnBuilder(val);
			if (optValue == null)
			{
				obj.AddNothing();
			}
			else
			{
				FSharpOption<string> val2 = optValue;
				string item = val2.Value;
				obj.Add(Cell.NewText(item));
			}
			return obj.ToField();
		}

		[CompilationMapping(SourceConstructFlags.Value)]
		internal static IDictionary<string, string> FieldNames
		{
			get
			{
				return RequestItemColumns;
			}
		}

		/// <summary>
		/// Returns the same key that BuildResult uses to name the body column.
		/// </summary>
		[DebuggerNonUserCode]
		internal static string GetBodyColumnName()
		{
			return fp.cja(-1604483693);
		}

		/// <summary>
		/// Throws unless the container holds the record looked up first, whose items feed the known
		/// fields. The two other item records are optional and give empty sequences when absent.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static ActionResult BuildResult(IncomingRequestContainer container, IncomingHttpRequestAction action)
		{
			FSharpMap<string, RunSessionInputDataRecord> records = container.Records;
			RunSessionInputDataRecord value;
			if (records.TryGetValue(fp.cja(-1604483666), out value))
			{
				IEnumerable<Field> itemSequence;
				RunSessionInputDataRecord record;
				if (records.TryGetValue(fp.cja(-1604483652), out record))
				{
					RunSessionInputValueItem[] items = record.Items;
					itemSequence = SeqModule.Map(InputItemToField.Instance, items);
				}
				else
				{
					itemSequence = SeqModule.Empty<Field>();
				}
				IEnumerable<Field> itemFields = itemSequence;
				record = null;
				IEnumerable<Field> headerSequence;
				if (records.TryGetValue(fp.cja(-1604483502), out record))
				{
					RunSessionInputValueItem[] headerItems = record.Items;
					headerSequence = SeqModule.Map(HeaderToField.Instance, headerItems);
				}
				else
				{
					headerSequence = SeqModule.Empty<Field>();
				}
				IEnumerable<Field> headerFields = headerSequence;
				RunSessionInputValueItem[] knownItems = value.Items;
				IEnumerable<Field> knownFields = SeqModule.Choose(KnownItemToField.Instance, knownItems);
				ColumnBuilder bodyColumn = new ColumnBuilder(fp.cja(-1604483693));
				record = null;
				// When this record exists, the body comes from one of its value items, and a
				// missing item throws. A missing or zero-length value gives an empty cell.
				// Otherwise container.Body is used, where an empty string still becomes a text
				// cell.
				if (records.TryGetValue(fp.cja(-1604483470), out record))
				{
					FSharpOption<RunSessionInputValueItem> valueOption = record.GetValueOption(fp.cja(-1604483554));
					if (valueOption == null)
					{
						throw new Exception(fp.cja(-1604483550));
					}
					RunSessionInputValueItem bodyItem = valueOption.Value;
					FSharpOption<string> bodyValue = bodyItem.Value;
					if (bodyValue != null && bodyValue.Value.Length > 0)
					{
						bodyColumn.Add(Cell.NewText(bodyValue.Value));
					}
					else
					{
						bodyColumn.AddNothing();
					}
				}
				else
				{
					FSharpOption<string> body = container.Body;
					if (body == null)
					{
						bodyColumn.AddNothing();
					}
					else
					{
						string text = body.Value;
						bodyColumn.Add(Cell.NewText(text));
					}
				}
				// Result order is body first, then known items, plain items and headers. The
				// pieces stay lazy until ArrayModule.OfSeq materialises them. Example: 2 surviving
				// known items, 1 plain item and 3 headers give 1 + 2 + 1 + 3 = 7 fields.
				IEnumerable<Field>[] sequence = new IEnumerable<Field>[4]
				{
					new BodySequence(bodyColumn, 0, null),
					knownFields,
					itemFields,
					headerFields
				};
				Field[] fields = ArrayModule.OfSeq(SeqModule.Concat<IEnumerable<Field>, Field>(sequence));
				// Only the field array varies; the string and warning arrays are always empty
				// here.
				return new ActionResult(action.NewFields(fields), new string[0], new Warning[0], null);
			}
			throw new Exception(fp.cja(-1604483389));
		}

		/// <summary>
		/// Hands a closure capturing context and builder to TplPrimitives.runAsTask, which exposes
		/// its outcome as a Task.
		/// </summary>
		internal static Task<FSharpOption<IncomingRequestContainer>> ReadRequest(EvaluationContext context, IRunSessionInputContainerBuilder builder)
		{
			return TplPrimitives.runAsTask(new ReadRequestClosure(context, builder));
		}

		/// <summary>
		/// A None request (null) gives a result with no fields rather than an error. Either result
		/// is wrapped directly in a Ply with no awaiting.
		/// </summary>
		internal static Ply<ActionResult> ToResult(IncomingHttpRequestAction action, FSharpOption<IncomingRequestContainer> request)
		{
			ActionResult result;
			if (request == null)
			{
				result = new ActionResult(new Field[0], new string[0], new Warning[0], null);
			}
			else
			{
				FSharpOption<IncomingRequestContainer> val = request;
				IncomingRequestContainer value = val.Value;
				result = IncomingHTTPRequest.BuildResult(value, action);
			}
			return new Ply<ActionResult>(result);
		}

		/// <summary>
		/// Starts the action's work as a Task by passing a closure over the context and action to
		/// TplPrimitives.runAsTask.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static Task<ActionResult> Run(EvaluationContext context, IncomingHttpRequestAction action)
		{
			return TplPrimitives.runAsTask(new RunClosure(context, action));
		}
	}
}
