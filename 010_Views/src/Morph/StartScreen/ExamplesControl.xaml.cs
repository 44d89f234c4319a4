/*
 * Lists the example projects bundled in the Examples folder next to the executable, and opens
 * either a project or its HTML instructions. Refresh scans each subfolder and builds the expected
 * project path <Examples>\<name>\<name> plus the project extension. It passes the list to
 * ctlItems, which renders the items and opens them. Item buttons, thumbnails and context-menu
 * entries all map the clicked element back to its project path through GetEventItem. The
 * instructions path is then derived from that project path. The constructor configures the context
 * menu, empty text and item template, so Refresh relies on it having run.
 */
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;

namespace Morph.StartScreen
{
    internal partial class ExamplesControl : UserControl
    {
        #region Constructors

        public ExamplesControl()
        {
            InitializeComponent();

            this.ctlItems.ItemContextMenu = this.ItemContextMenu;
            this.ctlItems.SetEmptyText(Morph.CSContracts.Localization.Localizer.Localize(this, "This folder doesn't have sample data"));
            this.ctlItems.SetItemTemplate((DataTemplate)base.FindResource("ItemData"));
        }
        #endregion

        #region P R O P E R T I E S /////////////////////////////////////////////////////////////
        #region IsContentLoaded

        public bool IsContentLoaded
        {
            get
            {
                return this.ctlItems.GetIsContentLoaded();
            }
        }

        /// <summary>
        /// Returns an empty list if the folder is missing or enumeration throws. Paths are built
        /// from subfolder names only, without checking that the project file exists.
        /// </summary>
        private List<string> GetExamples()
        {
            List<string> examples = new();

            try
            {
                if (Directory.Exists(this.ExamplesFolderPath))
                {
                    var exampleDir = new DirectoryInfo(this.ExamplesFolderPath);
                    foreach (var dir in exampleDir.GetDirectories())
                    {
                        examples.Add(this.GetProjectPath(dir.Name));
                    }
                }
            }
            catch
            {
                // On any failure, paths already collected are discarded, so the list is either
                // complete or empty.
                examples = new();
            }

            return examples;
        }

        public void OpenInstructions(string fileName)
        {
            try
            {
                // Launch errors, such as a missing instructions file, are handed to
                // Global.HandleException rather than thrown to the click handler.
                FileSystemUtil.Launch(this.GetInstructionsPath(fileName), null);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null);
            }
        }

        private string GetProjectPath(string name)
        {
            // For a subfolder "Sales" this gives <Examples>\Sales\Sales plus
            // Constants.ProjExtension.
            return Path.Combine(this.ExamplesFolderPath, name, name + Constants.ProjExtension);
        }

        /// <summary>
        /// Uses the folder that holds the project file, named after that folder. For
        /// &lt;Examples&gt;\Sales\Sales plus the project extension, folderPath is
        /// &lt;Examples&gt;\Sales, projName is "Sales", and the result is
        /// &lt;Examples&gt;\Sales\Sales.html.
        /// </summary>
        private string GetInstructionsPath(string fileName)
        {
            string folderPath = Path.GetDirectoryName(fileName);
            string projName = Path.GetFileName(folderPath);
            return Path.Combine(folderPath, projName + ".html");
        }
        #endregion

        #region ExamplesFolderPath
        public string ExamplesFolderPath
        {
            get
            {
                return Path.Combine(Global.ExeFolderPath, "Examples");
            }
        }
        #endregion

        #region ItemContextMenu
        private ContextMenu ItemContextMenu
        {
            get
            {
                return (ContextMenu)base.FindResource("ExampleControl.itemContextMenu");
            }
        }
        #endregion
        #endregion
        #region E V E N T  H A N D L I N G //////////////////////////////////////////////////////

        private void mnuOpen_Click(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is the element the context menu was opened on, which identifies the
            // example that was clicked.
            this.ctlItems.OpenItem(this.ctlItems.GetEventItem(this.ItemContextMenu.PlacementTarget));
        }

        private void mnuInstructions_Click(object sender, RoutedEventArgs e)
        {
            this.OpenInstructions(this.ctlItems.GetEventItem(this.ItemContextMenu.PlacementTarget));
        }
        #endregion

        #region PUBLIC METHODS ///////////////////////////////////////////////////////////////////

        public void Refresh()
        {
            this.ctlItems.AttachItems(this.GetExamples());
        }
        #endregion

        #region EVENT HANDLING ///////////////////////////////////////////////////////////////////

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            this.ctlItems.OpenItem(this.ctlItems.GetEventItem(sender));
        }

        private void imgThumbnail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ctlItems.OpenItem(this.ctlItems.GetEventItem(sender));
            // Marking the event handled stops the click from reaching parent elements after the
            // project has been opened.
            e.Handled = true;
        }

        private void lnkInstructions_Click(object sender, RoutedEventArgs e)
        {
            this.OpenInstructions(this.ctlItems.GetEventItem(sender));
        }
        #endregion
    }
}
