namespace AnalysisPanel
{
    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for TypifiedPathsEditor.xaml
    /// </summary>
    internal sealed partial class TypifiedPathsEditor : UserControl
    {
        private MetaDataset metaDataset = null;

        private string newParameterName = "";
        /// <summary>
        /// set/get parameter name
        /// </summary>
        public string NewParameterName
        {
            get { return newParameterName; }
            set { newParameterName = value; }
        }

        private string filter = "Files|*.csv;*.xls;*.xlsx";
        /// <summary>
        /// set/get db file filter
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        private string dialogTitle = "Select the Database File.";
        /// <summary>
        /// set/get db file dialog title
        /// </summary>
        public string DialogTitle
        {
            get { return dialogTitle; }
            set { dialogTitle = value; }
        }

        private string projectFilePath = string.Empty;

        private string baseDirectory = "";

        /// <summary>
        /// Initializes a new instance of this class
        /// </summary>
        public TypifiedPathsEditor()
        {
            InitializeComponent();

            // Generated containers receive the editor's settings each time generation completes,
            // so rows added later get them too.
            this.itemsControl.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            ((INotifyCollectionChanged)this.itemsControl.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(ItemCollection_CollectionChanged);
        }

        /// <summary>
        /// 获取当前的元数据集
        /// </summary>
        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        /// <summary>
        /// 设置当前的元数据集
        /// </summary>
        public void SetMetaDataset(MetaDataset metaDataset)
        {
            this.metaDataset = metaDataset;
        }


        /// <summary>
        /// handle the event of generator status changed
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Other generator states are skipped because the item containers cannot be found
            // before generation ends.
            if (itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // The cast throws if the items source holds anything other than TypifiedPath
                // objects.
                foreach (TypifiedPath path in this.itemsControl.Items)
                {
                    // The control is found by its name inside each item's data template; renaming
                    // it in the XAML breaks this lookup and the two validators.
                    var pathBox = WpfUtil.FindItemControl<TypifiedFilePathControl>(this.itemsControl, path, "dje_zJW2N65CJHACSLTI_ejd", true);
                    if (pathBox != null)
                    {
                        pathBox.NewParameterName = this.NewParameterName;
                        pathBox.Filter = this.Filter;
                        pathBox.DialogTitle = this.DialogTitle;
                        pathBox.ProjectFilePath = this.GetProjectFilePath();
                        // The metadata set is passed as it stands and may be null if none has been
                        // set.
                        pathBox.GetColumnNamesFromMetaDataset(this.GetMetaDataset());
                    }
                }
            }
        }

        /// <summary>
        /// handle the event of collection changed
        /// </summary>
        void ItemCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace, move and reset actions are not forwarded.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.OnItemsChanged();
            }
        }


        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            // GetPathItems returns null until SetPathItems has been called, so adding or removing
            // before then throws.
            this.GetPathItems().Add(new TypifiedPath(false));
            // PathsModified is raised before RefreshRequested, so listeners see the change before
            // the refresh.
            this.OnPathsModified(EventArgs.Empty);
            this.OnRefreshRequested(EventArgs.Empty);
        }


        private void RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            var btn = (ImageButton)sender;
            // Each remove button carries its own item in Tag through the template binding, so the
            // row clicked is the one removed.
            this.GetPathItems().Remove((TypifiedPath)btn.Tag);
            this.OnPathsModified(EventArgs.Empty);
            this.OnRefreshRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Editing a path only requests a refresh and does not raise PathsModified.
        /// </summary>
        private void PathBoxChanged(object sender, EventArgs e)
        {
            this.OnRefreshRequested(EventArgs.Empty);
        }

        private void OnItemsChanged()
        {
        }


        /// <summary>
        /// validate the user input
        /// </summary>
        public bool ValidateNames()
        {
            // Validation stops at the first invalid path. Rows without a generated control are
            // skipped and count as valid.
            foreach (TypifiedPath path in this.GetPathItems())
            {
                var pathBox = WpfUtil.FindItemControl<TypifiedFilePathControl>(this.itemsControl, path, "dje_zJW2N65CJHACSLTI_ejd", false);

                if (pathBox != null && !pathBox.Validate(GetBaseDirectory(), null))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validate relative path
        /// </summary>
        /// <returns></returns>
        public bool ValidateRelativePaths()
        {
            foreach (TypifiedPath path in this.GetPathItems())
            {
                var pathBox = WpfUtil.FindItemControl<TypifiedFilePathControl>(this.itemsControl, path, "dje_zJW2N65CJHACSLTI_ejd", false);

                if (pathBox != null && !pathBox.ValidateRelativePath())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the underlying collection of TypifiedPath objects.
        /// </summary>
        public TypifiedPathCollection GetPathItems()
        {
            return (TypifiedPathCollection)this.itemsControl.ItemsSource;
        }

        /// <summary>
        /// Sets the underlying collection of TypifiedPath objects.
        /// </summary>
        public void SetPathItems(TypifiedPathCollection dataCollection)
        {
            // Clearing the source first forces the containers to be rebuilt even when the same
            // collection is passed again.
            this.itemsControl.ItemsSource = null;
            this.itemsControl.ItemsSource = dataCollection;
            OnItemsChanged();
        }

        /// <summary>
        /// Gets the project file path.
        /// </summary>
        public string GetProjectFilePath()
        {
            return projectFilePath;
        }

        /// <summary>
        /// Sets the project file path.
        /// </summary>
        public void SetProjectFilePath(string value)
        {
            projectFilePath = value;
        }

        /// <summary>
        /// Gets the directory used to validate the paths.
        /// </summary>
        public string GetBaseDirectory()
        {
            return baseDirectory;
        }

        /// <summary>
        /// Sets the directory used to validate the paths.
        /// </summary>
        public void SetBaseDirectory(string value)
        {
            baseDirectory = value;
        }

        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return this.parameterNameBox.Text;
            }
            set
            {
                this.parameterNameBox.Text = value;
            }
        }


        /// <summary>
        /// Occurs when a path is changed, added or removed.
        /// </summary>
        private event EventHandler RefreshRequested;

        /// <summary>
        /// Adds an event handler for RefreshRequested event.
        /// </summary>
        public void AddRefreshRequested(EventHandler handler)
        {
            this.RefreshRequested += handler;
        }

        /// <summary>
        /// Removes an event handler for RefreshRequested event.
        /// </summary>
        public void RemoveRefreshRequested(EventHandler handler)
        {
            this.RefreshRequested -= handler;
        }

        /// <summary>
        /// Raises the RefreshRequested event.
        /// </summary>
        private void OnRefreshRequested(EventArgs eventArgs)
        {
            var h = this.RefreshRequested;

            if (h != null)
            {
                h(this, eventArgs);
            }
        }

        /// <summary>
        /// Occurs when a new item is added or removed.
        /// </summary>
        public event EventHandler PathsModified;

        /// <summary>
        /// Raises the PathsModified event.
        /// </summary>
        private void OnPathsModified(EventArgs eventArgs)
        {
            var h = this.PathsModified;

            if (h != null)
            {
                h(this, eventArgs);
            }
        }
    }
}
