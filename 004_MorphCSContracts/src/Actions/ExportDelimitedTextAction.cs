/*
 * Describes an export action that writes the current dataset to a delimited text file, such as
 * CSV, and holds the settings that shape that file: path, separator, encoding, byte order mark,
 * decimal separator, quoting, headers, formatting and create-or-append mode. Settings are loaded
 * from XML by ReadOverride and written back by Save. Both apply the same two gates: the BOM flag
 * only when the encoding can write one, and the file-exists option only in Create mode. Clone
 * copies every setting into a new action, and GenerateDocumentation turns them into one readable
 * sentence for a project step.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
		[DisplayName("Export into delimited text file")]
		[HelpTopic("exporttext")]
		[MiniHelp("Export current dataset into a delimited text file (e.g. in CSV format).")]
		[ActionCategory("Export", "File")]
		[ActionCapability(ActionCapability.ExportData)]
		[System(KnownSystem.TextFile)]
		[System(KnownSystem.CsvFile)]
		public class ExportDelimitedTextAction : ActionBase, IActionWithPathDependencies, IActionWithDecimalSeparator
		{
			#region private fields

			/// <summary>
			/// Typed path of the output file; CollectColumnNames and CollectParameterNames walk it,
			/// so it can draw on columns and parameters as well as literal text.
			/// </summary>
			private TypifiedPath _FileName = new TypifiedPath();
			private TextSeparator _Separator = new TextSeparator();
			private TextEncoding _Encoding = new TextEncoding();
			/// <summary>
			/// Only meaningful when Encoding.CanWriteBom is true; ReadOverride, Save and
			/// GenerateDocumentation all ignore it otherwise.
			/// </summary>
			private bool _DontWriteBom = false;
			private DecimalSeparator _DecimalSeparator;
			private WrapTextMode _WrapTextMode;
			private bool _DontWriteColumnHeaders = false;
			/// <summary>
			/// Starts as true on a new action, but ReadOverride falls back to false when the
			/// attribute is missing from the XML.
			/// </summary>
			private bool _PreserveFormatting = true;
			private ExportFileMode _ExportFileMode = ExportFileMode.Create;
			/// <summary>
			/// Consulted only when ExportFileMode is Create; in append mode it is neither read,
			/// saved nor documented.
			/// </summary>
			private FileExistsOptionWithRename _FileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

			#endregion

			#region constructors

			public ExportDelimitedTextAction()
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

			public TextSeparator Separator
			{
				get { return _Separator; }
				set { _Separator = value; }
			}

			public TextEncoding Encoding
			{
				get { return _Encoding; }
				set { _Encoding = value; }
			}

			public bool DontWriteBom
			{
				get { return _DontWriteBom; }
				set { _DontWriteBom = value; }
			}

			public DecimalSeparator DecimalSeparator
			{
				get { return _DecimalSeparator; }
				set { _DecimalSeparator = value; }
			}

			public WrapTextMode WrapTextMode
			{
				get { return _WrapTextMode; }
				set { _WrapTextMode = value; }
			}

			public bool DontWriteColumnHeaders
			{
				get { return _DontWriteColumnHeaders; }
				set { _DontWriteColumnHeaders = value; }
			}

			public bool PreserveFormatting
			{
				get { return _PreserveFormatting; }
				set { _PreserveFormatting = value; }
			}

			public ExportFileMode ExportFileMode
			{
				get { return _ExportFileMode; }
				set { _ExportFileMode = value; }
			}

			public FileExistsOptionWithRename FileExistsOption
			{
				get { return _FileExistsOption; }
				set { _FileExistsOption = value; }
			}

			#endregion

			#region public methods

			/// <summary>
			/// Only the file name and the separator are validated; the file name check receives the
			/// project, module parameters and first input so that typed paths can be resolved
			/// against them.
			/// </summary>
			protected override void ValidatePropertiesOverride(ErrorCollection res)
			{
				FileName.ValidateProperties(res, ActionPropertyNames._FileName, true, Project, Module.Parameters, FirstInput, true);
				Separator.ValidateProperties(res, String.Empty);
			}

			/// <summary>
			/// Returns null while properties are invalid, so callers must handle a missing
			/// description.
			/// </summary>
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

			/// <summary>
			/// Always true: the action writes a file, which CollectPathDependencies also reports as
			/// an outbound dependency.
			/// </summary>
			public override bool CausesSideEffects
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Returns exactly one entry, the output file marked as DependencyKind.Outbound.
			/// </summary>
			public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
			{
				return new PathInfo[] { PathInfo.FromTypifiedPath(FileName, Project, parameters, FirstInput, false, DependencyKind.Outbound) };
			}

			public override void CollectColumnNames()
			{
				FileName.CollectColumnNames(RefColumnNames);
			}

			public override void CollectParameterNames()
			{
				FileName.CollectParameterNames(RefParameterNames);
			}

			/// <summary>
			/// Encoding must be read before DontWriteBom and ExportFileMode before
			/// FileExistsOption, because each of those later values is read only when the earlier
			/// one allows it; when a gate is closed, the property keeps whatever value it already
			/// had.
			/// </summary>
			public override void ReadOverride(XElement data)
			{
				FileName.Read(data.Element(ActionPropertyNames._FileName));
				Separator.Read(data.Element(ActionPropertyNames._Separator));
				Encoding.Read(data.Element(ActionPropertyNames._Encoding));
				if (Encoding.CanWriteBom)
					DontWriteBom = XmlUtil.GetXAttributeBoolValue(data, ActionPropertyNames._DontWriteBom, false);
				DecimalSeparator = XmlUtil.GetXAttributeEnumValue<DecimalSeparator>(data, ActionPropertyNames._DecimalSeparator, DecimalSeparator.Point);
				WrapTextMode = XmlUtil.GetXAttributeEnumValue<WrapTextMode>(data, ActionPropertyNames._WrapTextMode, WrapTextMode.Auto);
				DontWriteColumnHeaders = XmlUtil.GetXAttributeBoolValue(data, ActionPropertyNames._DontWriteColumnHeaders, false);
				PreserveFormatting = XmlUtil.GetXAttributeBoolValue(data, ActionPropertyNames._PreserveFormatting, false);
				ExportFileMode = XmlUtil.GetXAttributeEnumValue<ExportFileMode>(data, ActionPropertyNames._ExportFileMode, ExportFileMode.Create);
				if (ExportFileMode == ExportFileMode.Create)
					FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, ActionPropertyNames._FileExistsOption, FileExistsOptionWithRename.HaltProjectExecution);
			}

			/// <summary>
			/// Writes the same gated attributes that ReadOverride expects, so a save followed by a
			/// read restores the settings that apply to the chosen encoding and mode.
			/// </summary>
			public override XElement Save(string name)
			{
				XElement res = base.Save(name);
				res.Add(
					FileName.Save(ActionPropertyNames._FileName),
					Separator.Save(ActionPropertyNames._Separator),
					Encoding.Save(ActionPropertyNames._Encoding),
					XmlUtil.CreateAttribute(ActionPropertyNames._DecimalSeparator, DecimalSeparator),
					XmlUtil.CreateAttribute(ActionPropertyNames._WrapTextMode, WrapTextMode),
					XmlUtil.CreateAttribute(ActionPropertyNames._DontWriteColumnHeaders, DontWriteColumnHeaders),
					XmlUtil.CreateAttribute(ActionPropertyNames._PreserveFormatting, PreserveFormatting),
					XmlUtil.CreateAttribute(ActionPropertyNames._ExportFileMode, ExportFileMode)
				);
				if (Encoding.CanWriteBom)
					res.Add(XmlUtil.CreateAttribute(ActionPropertyNames._DontWriteBom, DontWriteBom));
				if (ExportFileMode == ExportFileMode.Create)
					res.Add(XmlUtil.CreateAttribute(ActionPropertyNames._FileExistsOption, FileExistsOption));
				return res;
			}

			/// <summary>
			/// The path, separator and encoding objects are cloned rather than assigned, so editing
			/// the copy does not change the original; the enums and flags are copied by value.
			/// </summary>
			public override ActionBase Clone()
			{
				ExportDelimitedTextAction res = base.Clone<ExportDelimitedTextAction>();
				res.FileName = FileName.Clone();
				res.Separator = Separator.Clone();
				res.Encoding = Encoding.Clone();
				res.DecimalSeparator = DecimalSeparator;
				res.WrapTextMode = WrapTextMode;
				res.DontWriteColumnHeaders = DontWriteColumnHeaders;
				res.PreserveFormatting = PreserveFormatting;
				res.ExportFileMode = ExportFileMode;
				res.DontWriteBom = DontWriteBom;
				res.FileExistsOption = FileExistsOption;
				return res;
			}

			/// <summary>
			/// Builds a single settings sentence and adds optional clauses only for non-default
			/// choices: for example, WrapTextMode.Everything adds the wrap-everything clause, and
			/// append mode prints "Append to end" instead of "Create".
			/// </summary>
			public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
			{
				step.Description.AddText("Write into the delimited text file ", null);
				FileName.AddToDocumentation(step.Description, ActionPropertyNames._File, String.Empty);
				string s = " with the following settings: ";
				s = s + Separator.GenerateDocumentation(false);
				s = s + ". " + Encoding.GenerateDocumentation(ActionPropertyNames._Encoding);
				s = s + ". " + ActionPropertyNames._DecimalSeparator + " is " + DecimalSeparator.GetEnumDescription().ToLower();
				if (WrapTextMode == WrapTextMode.Everything)
					s += ". " + ActionPropertyNames._WrapTextWithQuotes + " everything";
				if (DontWriteColumnHeaders)
					s += ". " + ActionPropertyNames._DontWriteColumnHeaders;
				if (PreserveFormatting)
					s += ". " + ActionPropertyNames._PreserveFormatting;
				s = s + ". " + ActionPropertyNames._ExportFileMode + " is " + (ExportFileMode == ExportFileMode.Create ? "Create" : "Append to end");
				if (Encoding.CanWriteBom && DontWriteBom)
					s += ". " + ActionPropertyNames._DontWriteBom;
				s += ".";
				step.Description.AddText(s, null);

				// The file-exists behaviour is documented only in Create mode, matching what Save
				// persists.
				if (ExportFileMode == ExportFileMode.Create)
					step.Description.AddFileExistsOption(FileExistsOption);
			}

			#endregion
		}
}
