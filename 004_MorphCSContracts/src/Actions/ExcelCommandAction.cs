using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Provides access to and manipulation of an Excel spreadsheet.
    /// </summary>
    [DisplayName("Excel command")]
    [HelpTopic("excelcommand")]
    [MiniHelp("Perform an action with an Excel spreadsheet.")]
    [ActionCategory("Workflow", new[] { "External" })]
    [SystemAttribute(KnownSystem.ExcelSpreadsheet)]
    [UnavailableInFreeVersion]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class ExcelCommandAction: ActionBase, IActionWithPathDependencies, IActionWithCommands
    {
        // This default matches the constructor's last step and the fallback in ReadOverride, so an
        // action read without a type attribute lists sheets.
        private ExcelCommandType fCommandType = ExcelCommandType.ListSheetsRanges;
        // The CommandType setter points this at one of the seven per-type instances below. The
        // public setter can also replace it with any other object.
        private Commands.ExcelCommandBase fCommand;

        // Each command type keeps its own instance for the life of the action. Switching
        // CommandType back and forth therefore keeps each command's settings instead of discarding
        // them.
        private ExcelCommandListSheetsRanges fCommandListSheetsRanges;
        private ExcelCommandRunVbaMacro fCommandRunVbaMacro;
        private ExcelCommandRenameSheet fCommandRenameSheet;
        private ExcelCommandDeleteSheet fCommandDeleteSheet;
        private ExcelCommandRecalculateWorkbook fCommandRecalculateWorkbook;
        private ExcelCommandReSave fCommandReSave;
        private ExcelCommandSavePdf fCommandSavePdf;
        private TypifiedPath fFileName = new TypifiedPath();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ExcelCommandAction"/> class.
        /// </summary>
        public ExcelCommandAction()
            : base(1, 1)
        {
            // All seven instances must exist before CommandType is set, because its setter copies
            // one of them into Command. Reversing these steps would leave Command null.
            CommandListSheetsRanges = new ExcelCommandListSheetsRanges(this);
            CommandRunVbaMacro = new ExcelCommandRunVbaMacro(this);
            CommandRenameSheet = new ExcelCommandRenameSheet(this);
            CommandDeleteSheet = new ExcelCommandDeleteSheet(this);
            CommandRecalculateWorkbook = new ExcelCommandRecalculateWorkbook(this);
            CommandReSave = new ExcelCommandReSave(this);
            CommandSavePdf = new ExcelCommandSavePdf(this);
            // This goes through the property, not the field, so that Command is assigned. Setting
            // fCommandType alone would leave Command null, and validation, Save and Description
            // would then throw.
            CommandType = ExcelCommandType.ListSheetsRanges;
        }

        /// <summary>
        /// Path of a spreadsheet file.
        /// </summary>
        public TypifiedPath FileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        /// <summary>
        /// Excel command.
        /// </summary>
        public ExcelCommandBase Command
        {
            get { return fCommand; }
            set { fCommand = value; }
        }

        /// <summary>
        /// Command to list all the sheets in a spreadsheet, and if a sheet contains tabular data, then to list the data range.
        /// </summary>
        public ExcelCommandListSheetsRanges CommandListSheetsRanges
        {
            get { return fCommandListSheetsRanges; }
            private set { fCommandListSheetsRanges = value; }
        }

        /// <summary>
        /// Command to run a VBA macro and save the file.
        /// </summary>
        public ExcelCommandRunVbaMacro CommandRunVbaMacro
        {
            get { return fCommandRunVbaMacro; }
            private set { fCommandRunVbaMacro = value; }
        }

        /// <summary>
        /// Command to rename a sheet.
        /// </summary>
        public ExcelCommandRenameSheet CommandRenameSheet
        {
            get { return fCommandRenameSheet; }
            private set { fCommandRenameSheet = value; }
        }

        /// <summary>
        /// Command to delete a sheet.
        /// </summary>
        public ExcelCommandDeleteSheet CommandDeleteSheet
        {
            get { return fCommandDeleteSheet; }
            private set { fCommandDeleteSheet = value; }
        }

        /// <summary>
        /// Command to recalculate the workbook.
        /// </summary>
        public ExcelCommandRecalculateWorkbook CommandRecalculateWorkbook
        {
            get { return fCommandRecalculateWorkbook;}
            private set { fCommandRecalculateWorkbook = value;}
        }
        
        /// <summary>
        /// Command to open and re-save the workbook.
        /// </summary>
        public ExcelCommandReSave CommandReSave
        {
            get { return fCommandReSave; }
            private set { fCommandReSave = value; }
        }

        /// <summary>
        /// Command to export to PDF.
        /// </summary>
        public ExcelCommandSavePdf CommandSavePdf
        {
            get { return fCommandSavePdf; }
            private set { fCommandSavePdf = value; }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The error list.</param>
        protected override void ValidatePropertiesOverride(
            ErrorCollection res)
        {
            FileName.ValidateProperties(res, dw.alr(14746584), true,
                Project, Module.Parameters, FirstInput, true);

            // Only the selected command is validated. The six inactive instances may hold invalid
            // settings without producing errors.
            Command.ValidateProperties(res, Module.Parameters);
        }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string Description
        {
            get
            {
                // Invalid properties give null rather than a partial text.
                return ArePropertiesValid
                           ? Command.GetDescription(FileName)
                           : null;
            }
        }

        /// <summary>
        /// Gets the input/output description: the input or output is the file path. There is no inline data.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Only the listing command reports the file as an input. Every other type reports
                // an empty description here, even with a valid path.
                return (CommandType == ExcelCommandType.ListSheetsRanges
                        && FileName.ArePropertiesValid(true, Project, Module.Parameters, FirstInput, false))
                           ? FileName.ToInputOutputDescription(dw.alr(14746664))
                           : InputOutputDescription.Empty();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command causes side effects (true), or not (false). Most commands do (all VBA commands do), however some don't (the query commands).
        /// </summary>
        /// <value><c>true</c> if causes side effects; otherwise, <c>false</c>.</value>
        public override bool CausesSideEffects
        {
            get
            {
                // A skipped step does nothing at run time, so even a writing command then reports
                // no side effects.
                if (IsSkipped)
                    return false;

                // Listing is the only read-only type; every other ExcelCommandType counts as
                // changing something.
                return CommandType != ExcelCommandType.ListSheetsRanges;
            }
        }

        /// <summary>
        /// Collects the lists of files/folders that this action depends on.
        /// </summary>
        /// <param name="parameters"></param>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Exactly one dependency is returned. Its direction follows the same read-only split
            // as CausesSideEffects: inbound for listing, outbound for everything else.
            return CommandType == ExcelCommandType.ListSheetsRanges
                       ? new []
                             {
                                 PathInfo.FromTypifiedPath(
                                     FileName, Project, parameters, FirstInput, false,
                                     DependencyKind.Inbound)
                             }
                       : new []
                             {
                                 PathInfo.FromTypifiedPath(
                                     FileName, Project, parameters, FirstInput, false,
                                     DependencyKind.Outbound)
                             };
        }

        /// <summary>
        /// Collects the parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            FileName.CollectParameterNames(RefParameterNames);
            // Only the active command adds names, matching what is validated.
            Command.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collects the column names.
        /// </summary>
        public override void CollectColumnNames()
        {
            FileName.CollectColumnNames(RefColumnNames);
            Command.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Reads this instance from the specified persistent data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReadOverride(XElement data)
        {
            FileName.Read(data.Element(dw.alr(14749163)));
            // CommandType must be read before the command element, because its setter chooses
            // which instance the following Read fills.
            CommandType = XmlUtil.GetXAttributeEnumValue(
                data, dw.alr(14768143), ExcelCommandType.ListSheetsRanges);
            // A missing command element leaves the selected command with the settings it already
            // had, rather than failing.
            if (data.Element(dw.alr(14768375)) != null)
            {
                Command.Read(data.Element(dw.alr(14768375)));
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(
                FileName.Save(dw.alr(14749163)),
                XmlUtil.CreateAttribute(dw.alr(14768143), CommandType)
                );
            // A command may save nothing; a null element is not added, and on reading ReadOverride
            // then keeps that command's existing settings.
            XElement xElement = Command.Save(dw.alr(14768375));
            if (xElement != null)
            {
                data.Add(xElement);
            }
            return data;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override ActionBase Clone()
        {
            var clone = Clone<ExcelCommandAction>();
            clone.FileName = FileName.Clone();
            // Each per-type command is cloned against the new action, so the copy never shares a
            // command instance with this one.
            clone.CommandListSheetsRanges =
                (ExcelCommandListSheetsRanges)CommandListSheetsRanges.Clone(clone);
            clone.CommandRunVbaMacro =
                (ExcelCommandRunVbaMacro)CommandRunVbaMacro.Clone(clone);
            clone.CommandRenameSheet =
                (ExcelCommandRenameSheet)CommandRenameSheet.Clone(clone);
            clone.CommandDeleteSheet =
                (ExcelCommandDeleteSheet)CommandDeleteSheet.Clone(clone);
            clone.CommandRecalculateWorkbook =
                (ExcelCommandRecalculateWorkbook)CommandRecalculateWorkbook.Clone(clone);
            clone.CommandReSave =
                (ExcelCommandReSave)CommandReSave.Clone(clone);
            clone.CommandSavePdf =
                (ExcelCommandSavePdf)CommandSavePdf.Clone(clone);
            // CommandType is set after all seven clones are assigned, so Command refers to the
            // clone's own instance. Set earlier, it would reference an instance that is then
            // replaced.
            clone.CommandType = CommandType;
            return clone;
        }

        /// <summary>
        /// Generates documentation for the user in step.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">List of data connectors shared at a higher level (jobs or a section); use this only if IsPivot is true.</param>
        public override void GenerateDocumentation(
            Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            Command.GenerateDocumentation(step, FileName);
        }

        /// <summary>
        /// Gets and sets the type of the command.
        /// </summary>
        /// <value>The type of the command.</value>
        public ExcelCommandType CommandType
        {
            get { return fCommandType; }
            set
            {
                // The field is stored even when no branch matches; Command then keeps its previous
                // object.
                fCommandType = value;
                if (fCommandType == ExcelCommandType.ListSheetsRanges)
                {
                    Command = CommandListSheetsRanges;
                    return;
                }
                if (fCommandType == ExcelCommandType.RunVbaMacro)
                {
                    Command = CommandRunVbaMacro;
                    return;
                }
                if (fCommandType == ExcelCommandType.RenameSheet)
                {
                    Command = CommandRenameSheet;
                    return;
                }
                if (fCommandType == ExcelCommandType.DeleteSheet)
                {
                    Command = CommandDeleteSheet;
                    return;
                }
                if (fCommandType == ExcelCommandType.RecalculateWorkbook)
                {
                    Command = CommandRecalculateWorkbook;
                    return;
                }
                if (fCommandType == ExcelCommandType.ReSave)
                {
                    Command = CommandReSave;
                    return;
                }
                if (fCommandType == ExcelCommandType.SavePdf)
                {
                    Command = CommandSavePdf;
                    return;
                }
            }
        }

        /// <summary>
        /// Initializes and attaches the type of a command.
        /// </summary>
        /// <param name="commandType">Type of a command.</param>
        public void SetCommand(Type commandType)
        {
            // An unknown class throws ArgumentException before CommandType is touched, so the
            // current command stays selected.
            CommandType = GetCommandType(commandType);
        }

        /// <summary>
        /// Gets the command display name.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns>Command display name corresponding to the class.</returns>
        public string GetCommandDisplayName(Type commandType)
        {
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Gets the type of the command.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns>The <see cref="T:ExcelCommandType"/>, corresponding to the specified class.</returns>
        /// <exception cref="T:System.ArgumentException"></exception>
        public static ExcelCommandType GetCommandType(Type commandType)
        {
            // Types are compared exactly, so a subclass of a command class is not recognised and
            // throws.
            if (commandType == typeof (ExcelCommandListSheetsRanges))
            {
                return ExcelCommandType.ListSheetsRanges;
            }
            if (commandType == typeof (ExcelCommandRunVbaMacro))
            {
                return ExcelCommandType.RunVbaMacro;
            }
            if (commandType == typeof (ExcelCommandRenameSheet))
            {
                return ExcelCommandType.RenameSheet;
            }
            if (commandType == typeof (ExcelCommandDeleteSheet))
            {
                return ExcelCommandType.DeleteSheet;
            }
            if (commandType == typeof (ExcelCommandRecalculateWorkbook))
            {
                return ExcelCommandType.RecalculateWorkbook;
            }
            if (commandType == typeof (ExcelCommandReSave))
            {
                return ExcelCommandType.ReSave;
            }
            if (commandType == typeof (ExcelCommandSavePdf))
            {
                return ExcelCommandType.SavePdf;
            }
            throw new ArgumentException(dw.alr(14768260));
        }
    }
}
