/*
 * Describes an export action that writes the current dataset into a spreadsheet workbook in one of
 * four modes: Create, CreateNewSheet, Replace or ReplaceTable. The mode decides which settings
 * apply: a named range and a table can be requested only in Create or CreateNewSheet, and the
 * file-exists option exists only in Create. Validation, column and parameter collection,
 * ReadOverride, Save and GenerateDocumentation all apply that same gating, so the stored XML holds
 * only the settings the mode uses. Static validators return an error message or null for a
 * worksheet, range or table name, and the Check methods turn any such message into a thrown
 * exception.
 */
using System;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Export into Excel file")]
	[HelpTopic("exportexcel")]
	[MiniHelp("Export current dataset into a new or existing Excel spreadsheet (.xlsx).")]
	[ActionCategory("Export", "File")]
	[ActionCapability(ActionCapability.ExportData)]
	[System(KnownSystem.ExcelSpreadsheet)]
	[LogicOwner(CodeOwners.Andrew_Wellazo)]
	public class ExportExcelAction : ActionBase, IActionWithPathDependencies
	{
		#region private fields

		private TypifiedPath _FileName = new TypifiedPath();
		/// <summary>
		/// Left at the enum's default on construction; ReadOverride falls back to Create when the
		/// attribute is absent.
		/// </summary>
		private ExcelExportMode _ExportMode;
		/// <summary>
		/// A new action targets a sheet named "Sheet1" given as literal text.
		/// </summary>
		private TypifiedText _WorksheetName = new TypifiedText("Sheet1", TypifiedTextType.Text);
		private bool _CreateNamedRange = false;
		/// <summary>
		/// Starts as empty text and matters only when CreateNamedRange is set in Create or
		/// CreateNewSheet mode.
		/// </summary>
		private TypifiedText _RangeName = new TypifiedText(TypifiedTextType.Text);
		private bool _CreateTable = false;
		/// <summary>
		/// Starts as empty text and matters only when CreateTable is set in Create or
		/// CreateNewSheet mode.
		/// </summary>
		private TypifiedText _TableName = new TypifiedText(TypifiedTextType.Text);
		private FileExistsOptionWithRename _FileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

		#endregion

		#region constructors

		public ExportExcelAction()
			: base(1, 1)
		{
		}

		#endregion

		#region public properties

		public TypifiedPath FileName
		{
			get { return _FileName; }
			set { _FileName = value; }
		}

		public ExcelExportMode ExportMode
		{
			get { return _ExportMode; }
			set { _ExportMode = value; }
		}

		public TypifiedText WorksheetName
		{
			get { return _WorksheetName; }
			set { _WorksheetName = value; }
		}

		public bool CreateNamedRange
		{
			get { return _CreateNamedRange; }
			set { _CreateNamedRange = value; }
		}

		public TypifiedText RangeName
		{
			get { return _RangeName; }
			set { _RangeName = value; }
		}

		public bool CreateTable
		{
			get { return _CreateTable; }
			set { _CreateTable = value; }
		}

		public TypifiedText TableName
		{
			get { return _TableName; }
			set { _TableName = value; }
		}

		public FileExistsOptionWithRename FileExistsOption
		{
			get { return _FileExistsOption; }
			set { _FileExistsOption = value; }
		}

		#endregion

		#region public methods

		/// <summary>
		/// The general typed-text checks run first; the stricter static name rules apply only when
		/// a name has type Text, so names drawn from columns or parameters skip them.
		/// Worksheet-name rules are skipped in Replace and ReplaceTable modes.
		/// </summary>
		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			FileName.ValidateProperties(res, ActionPropertyNames._FileName, true, Project, Module.Parameters, FirstInput, true);
			WorksheetName.ValidateProperties(res, ActionPropertyNames._WorksheetName, true, Module.Parameters, FirstInput);
			if (!ExportMode.IsOneOf(ExcelExportMode.Replace, ExcelExportMode.ReplaceTable) && (WorksheetName.Type == TypifiedTextType.Text))
			{
				string wsnameError = ValidateWorksheetName(WorksheetName.Value);
				if (!String.IsNullOrEmpty(wsnameError))
					res.AddError(new InvalidPropertyValueError(ActionPropertyNames._WorksheetName, wsnameError));
			}
			// Range and table names are checked only in the two modes that can create them, and
			// each only when its own flag is on.
			if (ExportMode.IsOneOf(ExcelExportMode.Create, ExcelExportMode.CreateNewSheet))
			{
				if (CreateNamedRange)
				{
					RangeName.ValidateProperties(res, ActionPropertyNames._RangeName, true, Module.Parameters, FirstInput);
					if (RangeName.Type == TypifiedTextType.Text)
					{
						string rangenameError = ValidateRangeName(RangeName.Value);
						if (!String.IsNullOrEmpty(rangenameError))
							res.AddError(new InvalidPropertyValueError(ActionPropertyNames._RangeName, rangenameError));
					}
				}
				if (CreateTable)
				{
					TableName.ValidateProperties(res, ActionPropertyNames._TableName, true, Module.Parameters, FirstInput);
					if (TableName.Type == TypifiedTextType.Text)
					{
						string tablenameError = ValidateTableName(TableName.Value);
						if (!String.IsNullOrEmpty(tablenameError))
							res.AddError(new InvalidPropertyValueError(ActionPropertyNames._TableName, tablenameError));
					}
				}
				// When both a named range and a table are requested, TableName.Equals(RangeName)
				// being true adds one extra error.
				if (CreateNamedRange && CreateTable && TableName.Equals(RangeName))
				{
					res.AddError(new Error(ActionPropertyNames._NamedRangeTableNamesMustNotMatch));
				}
			}
		}

		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
					return ActionPropertyNames._FileName + FileName.ToString(true, ActionPropertyNames._File);
				else
					return null;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (ArePropertiesValid)
					return FileName.ToInputOutputDescription(ActionPropertyNames._Output);
				else
					return null;
			}
		}

		public override bool CausesSideEffects
		{
			get
			{
				return true;
			}
		}

		public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
		{
			return new PathInfo[] { PathInfo.FromTypifiedPath(FileName, Project, parameters, FirstInput, false, DependencyKind.Outbound) };
		}

		/// <summary>
		/// Column names are gathered only from the fields the current mode uses, so disabled range
		/// or table names add nothing.
		/// </summary>
		public override void CollectColumnNames()
		{
			FileName.CollectColumnNames(RefColumnNames);
			WorksheetName.CollectColumnNames(RefColumnNames);
			if (ExportMode.IsOneOf(ExcelExportMode.Create, ExcelExportMode.CreateNewSheet))
			{
				if (CreateNamedRange)
					RangeName.CollectColumnNames(RefColumnNames);
				if (CreateTable)
					TableName.CollectColumnNames(RefColumnNames);
			}
		}

		/// <summary>
		/// Applies the same gating as CollectColumnNames, for parameter names.
		/// </summary>
		public override void CollectParameterNames()
		{
			FileName.CollectParameterNames(RefParameterNames);
			WorksheetName.CollectParameterNames(RefParameterNames);
			if (ExportMode.IsOneOf(ExcelExportMode.Create, ExcelExportMode.CreateNewSheet))
			{
				if (CreateNamedRange)
					RangeName.CollectParameterNames(RefParameterNames);
				if (CreateTable)
					TableName.CollectParameterNames(RefParameterNames);
			}
		}

		/// <summary>
		/// ExportMode is read before the fields it gates, and each create flag is read before its
		/// name element. In Replace or ReplaceTable mode the range and table settings keep their
		/// current values instead of being reset.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			FileName.Read(data.Element(ActionPropertyNames._FileName));
			WorksheetName.Read(data.Element(ActionPropertyNames._WorksheetName)); 
			ExportMode = XmlUtil.GetXAttributeEnumValue<ExcelExportMode>(data, ActionPropertyNames._ExportMode, ExcelExportMode.Create);
			if (ExportMode.IsOneOf(ExcelExportMode.Create, ExcelExportMode.CreateNewSheet))
			{
				CreateNamedRange = XmlUtil.GetXAttributeBoolValue(data, ActionPropertyNames._CreateNamedRange, false);
				if (CreateNamedRange)
					RangeName.Read(data.Element(ActionPropertyNames._RangeName));
				CreateTable = XmlUtil.GetXAttributeBoolValue(data, ActionPropertyNames._CreateTable, false);
				if (CreateTable)
					TableName.Read(data.Element(ActionPropertyNames._TableName));
			}
			if (ExportMode == ExcelExportMode.Create)
				FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, ActionPropertyNames._FileExistsOption, FileExistsOptionWithRename.HaltProjectExecution);
		}

		/// <summary>
		/// Each create flag is saved in Create and CreateNewSheet modes, but its name element is
		/// saved only when the flag is true; this matches what ReadOverride reads back.
		/// </summary>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(
				FileName.Save(ActionPropertyNames._FileName),
				WorksheetName.Save(ActionPropertyNames._WorksheetName),
				XmlUtil.CreateAttribute(ActionPropertyNames._ExportMode, ExportMode)
			);
			if (ExportMode.IsOneOf(ExcelExportMode.Create, ExcelExportMode.CreateNewSheet))
			{
				res.Add(XmlUtil.CreateAttribute(ActionPropertyNames._CreateNamedRange, CreateNamedRange));
				if (CreateNamedRange)
					res.Add(RangeName.Save(ActionPropertyNames._RangeName));
				res.Add(XmlUtil.CreateAttribute(ActionPropertyNames._CreateTable, CreateTable));
				if (CreateTable)
					res.Add(TableName.Save((ActionPropertyNames._TableName)));
			}
			if (ExportMode == ExcelExportMode.Create)
				res.Add(XmlUtil.CreateAttribute(ActionPropertyNames._FileExistsOption, FileExistsOption));
			return res;
		}

		/// <summary>
		/// RangeName and TableName are cloned whatever the mode, so a clone keeps settings that the
		/// current mode ignores.
		/// </summary>
		public override ActionBase Clone()
		{
			ExportExcelAction res = base.Clone<ExportExcelAction>();
			res.FileName = FileName.Clone();
			res.WorksheetName = WorksheetName.Clone();
			res.ExportMode = ExportMode;
			res.CreateNamedRange = CreateNamedRange;
			res.RangeName = RangeName.Clone();
			res.CreateTable = CreateTable;
			res.TableName = TableName.Clone();
			res.FileExistsOption = FileExistsOption;
			return res;
		}

		/// <summary>
		/// Describes only the branch for the current mode. In Replace mode the first block runs and
		/// none of the later checks match, so only one mode's text is emitted.
		/// </summary>
		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("Write into a spreadsheet in the Excel file ", null);
			if (ExportMode == ExcelExportMode.Replace)
			{
				step.Description.AddText("rewriting sheet " + WorksheetName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + " in ", null);
				FileName.AddFileToDocumentation(step.Description, ActionPropertyNames._File);
				step.Description.AddText(".", null);
			}
			if (ExportMode == ExcelExportMode.ReplaceTable)
			{
				step.Description.AddText("rewriting table " + WorksheetName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + " in ", null);
				FileName.AddFileToDocumentation(step.Description, ActionPropertyNames._File);
				step.Description.AddText(".", null);
			}
			else if (ExportMode == ExcelExportMode.Create)
			{
				step.Description.AddText("creating new book ", null);
				FileName.AddFileToDocumentation(step.Description, ActionPropertyNames._File);
				step.Description.AddText(" and writing data to sheet " + WorksheetName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + ".", null);
				if (CreateNamedRange)
					step.Description.AddText(" Also create named range with the name " + RangeName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + ".", null);
				if (CreateTable)
					step.Description.AddText(" Also create table with the name " + TableName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + ".", null);
			}
			else if (ExportMode == ExcelExportMode.CreateNewSheet)
			{
				// Here the worksheet name is formatted with an empty first label and the literal
				// "Worksheet", unlike the other branches.
				step.Description.AddText("create a new sheet " + WorksheetName.ToString(string.Empty, "Worksheet", false, string.Empty) + " in existing book ", null);
				FileName.AddFileToDocumentation(step.Description, ActionPropertyNames._File);
				step.Description.AddText(".", null);
				if (CreateNamedRange)
					step.Description.AddText(" Also create named range with the name " + RangeName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + ".", null);
				if (CreateTable)
					step.Description.AddText(" Also create table with the name " + TableName.ToString(ActionPropertyNames._Worksheet, ActionPropertyNames._File, false, string.Empty) + ".", null);
			}

			if (ExportMode == ExcelExportMode.Create)
				step.Description.AddFileExistsOption(FileExistsOption);
		}

		/// <summary>
		/// A null name throws ArgumentNullException. A name longer than 31 characters returns the
		/// too-long message, and a name containing any of \ / ? * : [ ] returns the
		/// invalid-characters message; otherwise the result is null. For example, "Q1/Q2" fails on
		/// '/', while an empty string passes both checks and returns null.
		/// </summary>
		public static string ValidateWorksheetName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(ActionPropertyNames._Name);
			if (name.Length > 31)
				return ActionPropertyNames._NameTooLong;
			char[] invalidChars = new char[] { '\\', '/', '?', '*', ':', '[', ']' };
			if (name.IndexOfAny(invalidChars) != -1)
				return ActionPropertyNames._NameWithInvalidChars;
			return null;
		}

		/// <summary>
		/// Checks are applied in order: a length over 255, then failure to match the
		/// range-and-table pattern, then a match on any of three further patterns. The first
		/// failing check returns prefix + label + suffix. There is no explicit null check, so a
		/// null name fails at name.Length with a NullReferenceException.
		/// </summary>
		private static string ValidateRangeAndTableName(string name, string label)
		{
			if (name.Length > 255)
				return ActionPropertyNames._InvalidNamePrefix + label + ActionPropertyNames._NameTooLong31;
			bool valid = Regex.IsMatch(name, ActionPropertyNames._RangeAndTableNameRegex);
			if (!valid)
				return ActionPropertyNames._InvalidNamePrefix + label + ActionPropertyNames._NameNotAllowed;
			if (Regex.IsMatch(name, ActionPropertyNames._Match1Cl1) || Regex.IsMatch(name, ActionPropertyNames._Match17) || Regex.IsMatch(name, ActionPropertyNames._MatchR162C1627))
				return ActionPropertyNames._InvalidNamePrefix + label + ActionPropertyNames._NameNotAllowed47;
			return null;
		}

		/// <summary>
		/// Supplies the range-name label so that error messages name the field.
		/// </summary>
		public static string ValidateRangeName(string name)
		{
			return ValidateRangeAndTableName(name, ActionPropertyNames._RangeName);
		}

		/// <summary>
		/// Supplies the table-name label so that error messages name the field.
		/// </summary>
		public static string ValidateTableName(string name)
		{
			return ValidateRangeAndTableName(name, ActionPropertyNames._TableName);
		}

		/// <summary>
		/// Throws a plain Exception carrying the validator's message; a null or empty result
		/// returns normally.
		/// </summary>
		public static void CheckWorksheetName(string name)
		{
			string error = ValidateWorksheetName(name);
			if (!String.IsNullOrEmpty(error))
				throw new Exception(error);
		}

		/// <summary>
		/// Same throw-on-message pattern as CheckWorksheetName, using the range-name rules.
		/// </summary>
		public static void CheckRangeName(string name)
		{
			string error = ValidateRangeName(name);
			if (!String.IsNullOrEmpty(error))
				throw new Exception(error);
		}

		/// <summary>
		/// Same throw-on-message pattern as CheckWorksheetName, using the table-name rules.
		/// </summary>
		public static void CheckTableName(string name)
		{
			string error = ValidateTableName(name);
			if (!String.IsNullOrEmpty(error))
				throw new Exception(error);
		}
		#endregion
	}
}
