/*
 * Runs a named VBA macro in a workbook opened for writing through Helpers.RunOnWritableWorkbook,
 * passes up to ten caller arguments, and returns the outcome as an ImportResult. The constructor
 * rejects an empty file or macro name, and any name for which
 * ExcelCommandRunVbaMacro.ValidateMacroName returns a message. Run collects the macro's return
 * value and any warnings inside the callback through closure variables. It then turns that value
 * into a single ReturnValue column only when capture was requested.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;

namespace Morph.DataDrivers.Excel.Command
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// A run VBA macro command.
	/// </summary>
	public class RunVbaMacroCommand
	{
		#region Instances

		readonly string _fileName;
		readonly string _macroName;
		readonly bool _captureReturnValue;
		readonly bool _issueWarningOnFail;
		readonly object[] _arguments;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RunVbaMacroCommand" /> class.
		/// </summary>
		/// <exception cref="ArgumentException">macroName
		/// or
		/// macroName</exception>
		/// <exception cref="ArgumentNullException">macroName</exception>
		public RunVbaMacroCommand(string fileName, string macroName, bool captureReturnValue, bool issueWarningOnFail, object[] arguments)
		{
			fileName.EnsureNonEmptyStringArgument(nameof(fileName));
			macroName.EnsureNonEmptyStringArgument(nameof(macroName));
			var s = ExcelCommandRunVbaMacro.ValidateMacroName(macroName);
			if (s != null) throw new Exception(s);

			_fileName = fileName;
			_macroName = macroName;
			_captureReturnValue = captureReturnValue;
			_issueWarningOnFail = issueWarningOnFail;
			_arguments = arguments;
		}

		#endregion

		#region Operations
		
		/// <summary>
		/// Runs the command.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public ImportResult Run(CancellationToken cancellationToken)
		{
			// Only the first ten caller arguments are copied, so extra ones are dropped, and empty
			// slots get Type.Missing so COM treats them as omitted. With two caller arguments,
			// slots 0 and 1 hold them and slots 2 to 9 hold Type.Missing.
			var arguments = new object[10];
			// Macro can accept 30 arguments. Fill missed with empty values.
			for (var i = 0; i < 10; i++)
			{
				if (i < _arguments.Length)
				{
					arguments[i] = _arguments[i];
				}
				else
				{
					arguments[i] = System.Type.Missing;
				}
			}
			
			object result = null;
			var columns = new Field[0];
			var warnings = new List<string>();
			
			Helpers.RunOnWritableWorkbook(_fileName, cancellationToken, (Excel.Application app, Excel.Workbook wb, Excel.Sheets sheets) =>
			{
				try
				{
					result = app.Run(_macroName,
						arguments[0], arguments[1], arguments[2], arguments[3], arguments[4],
						arguments[5], arguments[6], arguments[7], arguments[8], arguments[9],
						System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
						System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
						System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
						System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
				}
				catch (Exception e) when (e.HResult == -2146788248) // 0x80028018
				{
					// This HResult is handled as a missing macro: with warnings enabled it becomes
					// a warning and Run still returns, otherwise it is rethrown wrapped. An
					// exception thrown here is not caught by the next catch clause.
					var message = "Macro not found";
					if (_issueWarningOnFail)
					{
						warnings.Add(message);
					}
					else
					{
						throw new Exception(message, e);
					}
				}
				catch (Exception e) when (_issueWarningOnFail)
				{
					// Any other failure becomes a warning only when warnings are enabled;
					// otherwise it leaves Run. After a caught failure, result stays null and the
					// captured column is empty.
					var message = HelperUtil.FlattenExceptionMessage(e, null);
					warnings.Add(message);
				}
			});

			if (_captureReturnValue)
			{
				columns = GetColumns(result);
			}
			
			return new ImportResult(columns, warnings);
		}

		Field[] GetColumns(object result)
		{
			var cb = new ProtoColumn("ReturnValue");
			if (result != null)
			{
				// A string is an IEnumerable of characters, so it is excluded to keep it as one
				// value rather than one row per character. An array is flattened, and a
				// multidimensional one is read in row-major order.
				if (result is System.Collections.IEnumerable items && !(result is string))
				{
					// Value is an array
					foreach (var item in items)
					{
						if (item != null)
						{
							cb.Add(item.ToString()!);
						}
						else
						{
							cb.AddNothing();
						}
					}
				}
				else
				{
					// Single value
					cb.Add(result.ToString()!);
				}
			}
			
			return new[] {cb.ToField()};
		}
		#endregion
		
	}
}
