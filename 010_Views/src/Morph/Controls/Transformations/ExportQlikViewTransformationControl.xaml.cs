using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for ExportQlikViewTransformationControl.xaml (the editor of the built ExportQlikViewAction)
    /// </summary>
    internal partial class ExportQlikViewActionControl : ActionEditorBase
    {
        /// <summary>
        /// Initializes a new instance of ExportQlikViewActionControl.  Control constructor.
        /// </summary>
        public ExportQlikViewActionControl()
        {
            InitializeComponent();
            Loaded += control_Loaded;
            // The items are loaded in enum declaration order, which the FileExistsAction property
            // relies on.
            rsFileExistsAction.LoadEnumItems<FileExistsOptionWithRename>();
            ctlTableName.SelectParameterLabel();
        }

        private void control_Loaded(object sender, EventArgs e)
        {
            // Runs on Loaded rather than in the constructor because it needs the project from
            // GetProject.
            ctlFileName.ShowOpenButton(MorphGlobalResources.MorphResourceStrings.StrProject, GetProject(), GetModule(), GetFirstInput(), null);
        }

        /// <summary>
        /// Casts the transformation
        /// </summary>
        public ExportQlikViewAction CastedTransformation
        {
            get { return (ExportQlikViewAction)Action; }
        }

        /// <summary>
        /// Shows the properties from the control.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // The values are cloned so that editing in the panel leaves the transformation as it
            // was until Apply, and GetPropertyChangesOverride can compare the two.
            FileName = CastedTransformation.FileName.Clone();
            TableName = CastedTransformation.TableName.Clone();
            FileExistsAction = CastedTransformation.FileExistsOption;
        }

        /// <summary>
        /// Sets the initial focus on the Tranformation control when it is first displayed.
        /// </summary>
        public override void SetInitialFocus()
        {
            ctlFileName.Focus();
        }

        /// <summary>
        /// Gets a list of the property settings that were changed through UI changes on this control.
        /// </summary>
        /// <param name="propertyChanges">List of strings for properties that have changed.</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!FileName.Equals(CastedTransformation.FileName))
            {
                propertyChanges.AddChange(nameof(CastedTransformation.FileName), CastedTransformation.FileName, FileName);
            }
            if (!TableName.Equals(CastedTransformation.TableName))
            {
                propertyChanges.AddChange(nameof(CastedTransformation.TableName), CastedTransformation.TableName, TableName);
            }
            if (FileExistsAction != CastedTransformation.FileExistsOption)
            {
                propertyChanges.AddChange(nameof(CastedTransformation.FileExistsOption), CastedTransformation.FileExistsOption, FileExistsAction);
            }
        }

        /// <summary>
        /// Applies the properties in the UI controls to the underlying Tranformation.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.FileName = FileName;
            CastedTransformation.TableName = TableName;
            CastedTransformation.FileExistsOption = FileExistsAction;
        }

        /// <summary>
        /// Validates this control
        /// </summary>
        /// <returns>True if validation or form submit is pass otherwise false</returns>
        public override bool Validate()
        {
            if (!ctlFileName.Validate(null, null))
            {
                return false;
            }

            if (!ctlTableName.Validate(MorphGlobalResources.MorphResourceStrings.STR_TableName, null))
            {
                return false;
            }

            // Runs after the generic check, with an empty table name allowed, because the name is
            // optional.
            if (!ValidateQlikViewTableName(ctlTableName, GetProject(), true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates that any relative paths are not empty
        /// </summary>
        /// <returns>True if they are non-empty or form submit is pass otherwise false</returns>
        public override bool ValidateRelativePath()
        {
            return ctlFileName.ValidateRelativePath();
        }

        private void btnScript_Click(object sender, RoutedEventArgs e)
        {
            GenerateScript();
        }

        private void GenerateScript()
        {
            // FirstInput and its dataset are read below, so the previous steps have to run before
            // the incoming columns are known.
            if (!CastedTransformation.IsFirstInputCalculated)
            {
                MessageService.ShowError(MorphGlobalResources.MorphResourceStrings.STR_RunPreviousTransformationsBeforeExport, null);
                return;
            }
            // With no fields the loop adds no trailing comma, and the trim below would cut the "D"
            // from "LOAD" instead.
            if (CastedTransformation.FirstInput.Dataset.FieldNames.Length == 0)
            {
                MessageService.ShowError("There are no fields in incoming data. Nothing has been exported.", null);
                return;
            }
            // Checks the path and table name before they are expanded with the project parameters
            // for the script.
            if (!Validate())
            {
                return;
            }
            string script = string.Empty;
            // The table label line is written only when a table name was given; otherwise the
            // script starts at LOAD.
            if (ctlTableName.TypifiedText.HasValue)
            {
                script += StringUtil.InBrackets(ctlTableName.TypifiedText.GetTextValue(GetProject().Parameters)) + ":" + Environment.NewLine;
            }
            script += "LOAD";
            foreach (string fieldname in CastedTransformation.FirstInput.Dataset.FieldNames)
            {
                // Only names containing a space are bracketed; any other name is written into the
                // script exactly as it is.
                var fieldNameInBrackets = fieldname.Contains(" ")
                    ? "[" + fieldname + "]"
                    : fieldname;
                script += Environment.NewLine + "    " + fieldNameInBrackets + ",";
            }
            // Drops the trailing comma left after the last field; the field count was checked
            // above, so at least one comma is always there to remove. For fields "Id" and "Unit
            // Price" this gives "LOAD", "    Id," and "    [Unit Price]" followed by the FROM
            // line.
            script = script.Substring(0, script.Length - 1) + Environment.NewLine + "FROM [" + FileName.GetPathValue(GetProject().Parameters) + "]; ";
            TextDisplayDialog.ShowTextDialog(script, "QlikView Script", false, null);
        }

        private TypifiedPath FileName
        {
            get { return ctlFileName.TypifiedPath; }
            set { ctlFileName.TypifiedPath = value; }
        }

        private TypifiedText TableName
        {
            get { return ctlTableName.TypifiedText; }
            set { ctlTableName.TypifiedText = value; }
        }

        private FileExistsOptionWithRename FileExistsAction
        {
            // The selected index is the enum's numeric value, so the radio list has to stay in the
            // order loaded from FileExistsOptionWithRename.
            get { return (FileExistsOptionWithRename)rsFileExistsAction.SelectedIndex; }
            set { rsFileExistsAction.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Validate that the table name is a valid QV table name, add error message if not.
        /// </summary>
        /// <param name="ctl">The control holding the TypifiedText.</param>
        /// <param name="proj">The Morph.CSContracts.Project</param>
        /// <param name="allowEmpty">If true then allow the control to be null or empty</param>
        public static bool ValidateQlikViewTableName(TypifiedParameterEditor ctl, Project proj, bool allowEmpty)
        {
            try
            {
                // An empty name only passes when allowEmpty is set; otherwise it goes to the
                // QlikView name check like any other value.
                if (allowEmpty && !ctl.TypifiedText.HasValue) // if empty and we allow empty (not required) then return true
                {
                    return true;
                } 

                string err = ValidationUtil.ValidateQlikViewTableName(ctl.TypifiedText.GetTextValue(proj.Parameters));
                if (!string.IsNullOrEmpty(err))
                {
                    ctl.FocusEditor();
                    MessageService.ShowError(err, null);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ctl.FocusEditor();
                MessageService.ShowError(ex.Message, null);
                return false;
            }
        }
    }
}
