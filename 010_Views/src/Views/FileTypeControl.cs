/*
 * Lists file-type import actions and adds the chosen one to the selected workspace. A double click
 * or TryAddAction takes the selected descriptor and creates an action of its type. If the action
 * reads an input file, it asks the user to pick one and initializes the action from it, then hands
 * the action to the work area. PopulateActionTypes and GetActionTypeName turn descriptors into
 * list items with localized display names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Morph;
using Morph.AddData;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.Workflow;
using Morph.Workflow.WorkArea;

namespace Views
{
    internal sealed partial class FileTypeControl : ActionPageBase
    {
        public FileTypeControl()
        {
            this.InitializeComponent();
        }

        public override void LoadActionTypes()
        {
            // Fills the left list box with the file-type actions, using the shared population
            // helper.
            PopulateActionTypes(this.ListBoxesControl1, ActionDisplayNames.GetFileTypeActions());
        }

        private void ListBoxesControl_DoubleClick(object sender, EventArgs e)
        {
            // The page reports completion only when an action was really added; no selection or a
            // cancelled file dialog leaves it open.
            if (this.TryAddAction())
            {
                this.OnAddData_UserFinished(EventArgs.Empty);
            }
        }

        #region Private Methods

        private void ListBoxesControl_LeftBoxSelectedItemChanged(object sender, EventArgs e)
        {
        }

        #endregion Private Methods

        public override string GetTitle()
        {
            return LocalizedText.Get(-1438954864);
        }

        #region Public Methods

        public bool TryAddAction()
        {
            // With no selection a warning is shown and false returned; false also comes back when
            // the file dialog is cancelled.
            if (this.ListBoxesControl1.GetSelectedAction() != null)
            {
                return GetBrowsedActionAndAddToWorkspace(this.ListBoxesControl1.GetSelectedAction());
            }

            ErrorReporter.ShowWarning(LocalizedText.Get(-1438954770), this);
            return false;
        }

        /// <summary>
        /// Creates a new ActionBase for the selected action type, browses for its data file if it has one,
        /// and adds it as a table to the selected workspace.
        /// </summary>
        /// <returns>False if browsing was cancelled.</returns>
        private static bool GetBrowsedActionAndAddToWorkspace(ActionDescriptor actionInfoRec)
        {
            string inputFileName = null;
            // Created by reflection from the descriptor's type, which needs a public parameterless
            // constructor and must derive from ActionBase for the cast.
            ActionBase action = (ActionBase)Activator.CreateInstance(actionInfoRec.GetActionType());
            action.AutoStatus = ActionDisplayNames.GetAutoStatus(actionInfoRec);
            AnalysisView analysisView = null;

            // Browse for file to add:
            if (action is IActionWithInputFile actionWithInputFile)
            {
                string inputFilePath = FileDialogHelper.ShowOpenFileDialog(doUseMru: false,
                                                                doUseFolderOptions: true,
                                                                startupDirectory: Global.Project.FilePath,
                                                                defaultExtension: actionWithInputFile.DefaultExtension,
                                                                filter: actionWithInputFile.Filter,
                                                                title: string.Empty,
                                                                doMultiSelect: true,
                                                                doRestoreDirectory: true,
                                                                filterIndex: string.Empty,
                                                                owner: Global.MainWindow);
                // An empty result is treated as a cancel, and nothing is added.
                if (string.IsNullOrEmpty(inputFilePath))
                {   // Browse cancelled:
                    return false;
                }

                actionWithInputFile.InputFileDefinition.FileName.Value = inputFilePath;
                // Only the file name, without its directory, is passed on to the work area.
                inputFileName = Path.GetFileName(inputFilePath);
                analysisView = FileSystemActionHelper.TryInitialize(action, Global.Project, Global.Module, Global.MainWindow);
            }

            // Every action except fixed-width text import starts out marked as edited.
            action.IsEdited = !(action is ImportFixedWidthTextAction);

            // Auto adds:
            WorkAreaControl workArea = Global.WorkArea;
            // The fourth argument is true exactly when there is no input file name, i.e. for
            // actions without an input file.
            workArea.AddTableToSelectedWorkspace(new List<ActionBase>() { action }, null, inputFileName, string.IsNullOrEmpty(inputFileName), action.IsEdited, analysisView);

            return true;
        }

        public static void PopulateActionTypes(ListBoxesControl listBoxesControl, List<ActionDescriptor> actionDescriptors)
        {
            List<ActionTypeListItem> actions = new List<ActionTypeListItem>();

            foreach (ActionDescriptor actionInfoRec in actionDescriptors)
            {
                // Each descriptor becomes one list item carrying its display name, image and the
                // descriptor itself, in the given order.
                actions.Add(new ActionTypeListItem(GetActionTypeName(actionInfoRec), actionInfoRec.Image, actionInfoRec));
            }

            listBoxesControl.InitListBox1Items(actions);
        }

        public static string GetActionTypeName(ActionDescriptor actionInfoRec)
        {
            // Types are compared exactly, so a subclass of a listed action gets no match; unknown
            // types give an empty string.
            if (actionInfoRec.GetActionType() == typeof(ImportApacheParquetAction))
            {
                return LocalizedText.Get(-1438954814);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportDatasetAction))
            {
                return LocalizedText.Get(-1438954787);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportDelimitedTextAction))
            {
                return LocalizedText.Get(-1438954691);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportExcelAction))
            {
                return LocalizedText.Get(-1438954727);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportFixedWidthTextAction))
            {
                return LocalizedText.Get(-1438954639);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportJsonAction))
            {
                return LocalizedText.Get(-1438954678);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportPlainTextAction))
            {
                return LocalizedText.Get(-1438954662);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportQlikViewAction))
            {
                return LocalizedText.Get(-1438954572);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportSasAction))
            {
                return LocalizedText.Get(-1438954615);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportSpssAction))
            {
                return LocalizedText.Get(-1438954598);
            }
            if (actionInfoRec.GetActionType() == typeof(ImportXmlAction))
            {
                return LocalizedText.Get(-1438954518);
            }
            return string.Empty;
        }

        #endregion Public Methods
    }
}
