/*
 * A modal WPF dialog for editing command text into which project parameters, file paths and
 * folders can be inserted. EditText creates it, fills in the text and project, shows it, and
 * returns the edited text only when the user confirms. On load it lists the project's parameter
 * names as clickable links and attaches the insert menu to the toolbar. Choosing the second mode
 * shows a read-only preview with parameter values substituted, while the raw text is kept aside.
 * Window position and size are read from settings when the dialog is built and written back when
 * it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using System.ComponentModel;

namespace Views
{
    // <summary>
    // Interaction logic for ParameterizedTextDialog.xaml.
    // </summary>
    internal sealed partial class ParameterizedTextDialog : DialogBase
    {

        private Morph.CSContracts.Project m_project;

        private ContextMenu m_watermarksContextMenu;

        /// <summary>
        /// Raw editor text saved when preview mode is entered. It is written back into the editor
        /// when preview mode is left, and GetText returns it while the preview is showing.
        /// </summary>
        private string m_rememberedCommand = string.Empty;

        public Morph.CSContracts.Project GetProject()
        {
            return m_project;
        }

        public void SetProject(Morph.CSContracts.Project project)
        {
            m_project = project;
        }
        
        /// <summary>
        /// The Loaded handler reads the project, so SetProject must be called before the dialog is
        /// shown.
        /// </summary>
        public ParameterizedTextDialog()
        {
            InitializeComponent();
            Loaded += ParameterizedTextDialog_OnLoaded;
            LoadPlacement();
        }
        
        private void ParameterizedTextDialog_OnLoaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);    
            LoadStyles<Button>(StringTable.Lookup(1419669679), Array.Empty<string>());
            LoadStyles<ImageToggleButton>(StringTable.Lookup(1419669679), Array.Empty<string>());

            LoadWatermarksContextMenu();
            
            // Parameter names are listed in alphabetical order. Each link carries only the name,
            // which parameterList_LinkClick wraps in curly braces before inserting it.
            parameterList.SetLinks(GetProject().Parameters.OrderBy(param => param.Name).Select(
                param => new ListItem2(param.Name, null, null)
            ));
        
            queryEditor.SetFocusToEditor();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after the base initialization so these values take priority. With manual
            // sizing, the dialog keeps the size restored by LoadPlacement instead of fitting its
            // content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }
              
        protected override void OnClosing(CancelEventArgs e)
        {
            SavePlacement();
            base.OnClosing(e);
        }

        private void LoadWatermarksContextMenu()
        {
            m_watermarksContextMenu = (ContextMenu)FindResource("btnWatermarksContextMenu");
            MenuItem btnInsertFilePath = (MenuItem)LogicalTreeHelper.FindLogicalNode(m_watermarksContextMenu, "reloadMenuItem");
            // The item that inserts the project path is enabled only when the project has a
            // non-empty FilePath.
            btnInsertFilePath.IsEnabled = !string.IsNullOrEmpty(GetProject().FilePath);

            toolbar.SetContextMenu(m_watermarksContextMenu);
        }

        
        private void parameterList_LinkClick(object sender, ObjectEventArgs e)
        {
            InsertWatermarkInTextBox(StringUtil.InCurlyBraces(e.Object.ToString()));
        }

        private void optionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            queryEditor.LockEditingChecked = optionCheckBox.IsChecked.Value;
        }

        private void modeSelector_SelectionChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // Index 1 of modeSelector is the preview mode.
                if (IsUserSqlDialectSelected())
                {
                    // The raw text is saved before it is replaced. Without this, leaving preview
                    // mode or calling GetText would give back the substituted text instead of what
                    // the user typed.
                    m_rememberedCommand = queryEditor.GetEditorText();
                    queryEditor.SetEditorText(GetProject().Parameters.InsertInText(m_rememberedCommand, true, (SqlDialectBase)null));
                    // The preview is read-only, because any edits made to it would be discarded
                    // when leaving preview mode.
                    queryEditor.SetReadOnly(true);
                }
                else
                {
                    queryEditor.SetEditorText(m_rememberedCommand);
                    queryEditor.SetReadOnly(false);
                }
            }
            catch (Exception ex)
            {
                // Failures here are shown to the user rather than rethrown.
                MessageService.ShowError(ex.Message, this);
            }
        }

        private void queryEditor_Error(object sender, ErrorEventArgs2 e)
        {
            ReportError(e.GetException(), e.GetMessage());
        }

        private bool IsUserSqlDialectSelected()
        {
            return (modeSelector.SelectedIndex == 1);
        }

        public string GetText()
        {
            // In preview mode the editor holds substituted text, so the remembered raw text is
            // returned instead.
            if (IsUserSqlDialectSelected())
            {
                return m_rememberedCommand;
            }
            else
            {
                return queryEditor.GetEditorText();
            }
        }

        public void SetText(string command)
        {
            queryEditor.SetEditorText(command);
        }

        private void btnWatermarks_Click(object sender, RoutedEventArgs e)
        {
            m_watermarksContextMenu.IsOpen = true;
        }

        private void openFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string fileName = FileDialogs2.OpenFile(StringTable.Lookup(1419722313), null, StringTable.Lookup(1419658009), null, true, this);
            // An empty result, such as when the picker is cancelled, inserts nothing.
            if (!string.IsNullOrEmpty(fileName))
            {
                InsertWatermarkInTextBox(fileName);
            }
        }

        private void importMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string folder = FileDialogs2.SelectFolder(StringTable.Lookup(1419722338), false, string.Empty);
            if (!string.IsNullOrEmpty(folder))
            {
                InsertWatermarkInTextBox(folder);
            }
        }

        private void btnInsertFilePath_Click(object sender, RoutedEventArgs e)
        {
            InsertWatermarkInTextBox(GetProject().FilePath);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the modal dialog and makes ShowDialog in
            // EditText return true.
            DialogResult = true;
        }

        private void InsertWatermarkInTextBox(string replacementString)
        {
            try
            {
                queryEditor.InsertWatermark(replacementString);
                queryEditor.SetFocusToEditor();
            }
            catch (Exception ex)
            {
                // Insertion errors are reported through ReportError and not passed on to the menu
                // or link handlers.
                ReportError(ex, null);
            }
        }

        private void SavePlacement()
        {
            WindowPlacement.Save(
                this, AppServices.GetSettings().ParameterizedTextDialogLocationAndSize);
        }

        private void LoadPlacement()
        {
            WindowPlacement.Load(
               this, AppServices.GetSettings().ParameterizedTextDialogLocationAndSize, false);
        }

        // <summary>
        // Returns modified command text if not cancel otherwise null.
        // </summary>
        public static string EditText(string command, Morph.CSContracts.Project project)
        {
            ParameterizedTextDialog dialog =
                new ParameterizedTextDialog();
            dialog.SetText(command);
            dialog.SetProject(project);
            // ShowDialog returns a nullable bool, so closing the dialog any other way gives false
            // or null, and the method returns null.
            if (dialog.ShowDialog() == true)
                return dialog.GetText();
            else
                return null;
        }
    }
}
