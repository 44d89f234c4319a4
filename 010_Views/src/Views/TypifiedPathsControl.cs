/*
 * Manages an editable list of TypifiedPath rows shown in PathList, each edited by its own
 * TypifiedFilePathControl. The control keeps the dialog settings, project path and meta dataset in
 * fields and copies them into every row control once the item containers have been generated.
 * Adding or removing a row through the buttons raises Edited and then the changed handlers, while
 * a row reporting a created filename raises only the changed handlers.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for TypifiedPathsControl.xaml
    /// </summary>
    internal sealed partial class TypifiedPathsControl : System.Windows.Controls.UserControl
    {
        private MetaDataset _metaDataset;
        private EventHandler? _changed;
        private string _newParamName = "Path";
        private string _filter = "All files (*.*)|*.*";
        private string _dialogTitle = "Choose file";
        private string _projectFilePath = string.Empty;
        private string _selectedPath = "Files";

        public TypifiedPathsControl()
        {
            InitializeComponent();
            // Subscribes to generator status, not to the collection, because the row controls
            // exist only after their containers are generated.
            PathList.ItemContainerGenerator.StatusChanged += this.OnSCh;
            ((INotifyCollectionChanged)PathList.Items).CollectionChanged += this.OnColChanged;
        }

        public MetaDataset GetMetaDataset() => _metaDataset;

        public void SetMetaDataset(MetaDataset metaDataset) => _metaDataset = metaDataset;

        public string NewParameterName
        {
            get => _newParamName;
            set => _newParamName = value;
        }

        public string Filter
        {
            get => _filter;
            set => _filter = value;
        }

        public string DialogTitle
        {
            get => _dialogTitle;
            set => _dialogTitle = value;
        }

        public string GetProjectFilePath() => _projectFilePath;

        public void SetProjectFilePath(string projectFilePath)
        {
            _projectFilePath = projectFilePath;
        }

        private void OnSCh(object? sender, EventArgs e)
        {
            // Settings reach the rows only here, when containers are generated; the property
            // setters themselves push nothing to rows already shown.
            if (PathList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (TypifiedPath tPath in PathList.Items)
                {
                    // Looks up the element named "m_fpc" inside the row's template; rows without
                    // it are skipped.
                    var fpc = WpfUtil.FindItemControl<Morph.Controls.TypifiedFilePathControl>(PathList, tPath, "m_fpc", true);
                    if (fpc != null)
                    {
                        fpc.NewParameterName = NewParameterName;
                        fpc.Filter = Filter;
                        fpc.DialogTitle = DialogTitle;
                        fpc.ProjectFilePath = GetProjectFilePath();
                        fpc.GetColumnNamesFromMetaDataset(GetMetaDataset());
                    }
                }
            }
        }

        private void OnColChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove trigger the preview; Replace, Move and Reset are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.CalculatePreview();
            }
        }

        private void _addB_Click(object sender, RoutedEventArgs e)
        {
            // Edited fires before the changed handlers, both after the list already holds the new
            // row.
            this.GetPaths().Add(new TypifiedPath(false));
            this.OnEdited(EventArgs.Empty);
            this.OnChanged(EventArgs.Empty);
        }

        private void _removeB_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag holds the TypifiedPath of its row.
            var tPath = (Morph.Controls.ImageButton)sender;
            this.GetPaths().Remove(((TypifiedPath)tPath.Tag));
            this.OnEdited(EventArgs.Empty);
            this.OnChanged(EventArgs.Empty);
        }

        private void OnCreatedFilename(object sender, EventArgs e)
        {
            this.OnChanged(EventArgs.Empty);
        }

        private void CalculatePreview()
        {
        }

        public TypifiedPathCollection GetPaths()
        {
            return (TypifiedPathCollection)PathList.ItemsSource;
        }

        public void SetPaths(TypifiedPathCollection collection)
        {
            // Clearing ItemsSource first makes even the same collection rebuild its item
            // containers, so OnSCh runs again and reapplies the current settings.
            PathList.ItemsSource = null;
            PathList.ItemsSource = collection;
            this.CalculatePreview();
        }

        public string GetSelectedPath()
        {
            return _selectedPath;
        }

        public void SetSelectedPath(string selectedPath)
        {
            _selectedPath = selectedPath;
        }

        public string PathText
        {
            get { return PathInput.Text; }
            set { PathInput.Text = value; }
        }

        /// <summary>
        /// Changed handlers are kept in a private delegate rather than a public event, so
        /// subscribers add and remove them only through these two methods.
        /// </summary>
        public void AddChangedHandler(EventHandler eh)
        {
            _changed += eh;
        }

        public void RemoveChangedHandler(EventHandler eh)
        {
            _changed -= eh;
        }

        public event System.EventHandler? Edited;

        protected void OnChanged(EventArgs e)
        {
            _changed?.Invoke(this, e);
        }

        protected void OnEdited(EventArgs e)
        {
            Edited?.Invoke(this, e);
        }
    }
}
