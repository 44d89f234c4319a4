/*
 * Provides a WPF grid control for editing a location path, and a sortable collection of tasks. The
 * control stores a location model and enables its browse and clear buttons from that model. It
 * turns text edits and button clicks into its own events. The pick button resolves a new path in a
 * way chosen by the location's type and writes it back into the text box. The collection sets
 * itself up in its constructor and inserts tasks against a list ordered by task type and then
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class LocationPathBox : Grid
    {
        /// <summary>
        /// May be null until SetModel is called, so every reader goes through GetModel and checks
        /// for null.
        /// </summary>
        private LocationItem model;

        public LocationPathBox()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// When no model is set, the buttons keep whatever enabled state they already had.
        /// </summary>
        public void UpdateButtonStates()
        {
            if (GetModel() != null)
            {
                WpfUtil.EnableControls(GetModel().jma(), new UIElement[] { BrowseButton });
                WpfUtil.EnableControls(GetModel().jmb(), new UIElement[] { ClearButton });
            }
        }

        private void OnPathTextChanged(object sender, EventArgs e)
        {
            RaisePathChanged(GetPath());
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseBrowseRequested(EventArgs.Empty);
        }

        private void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseClearRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Reads the path before awaiting, so a dialog that returns the same path or null leaves
        /// the text and button states unchanged.
        /// </summary>
        private async void OnPickPathButtonClick(object sender, RoutedEventArgs e)
        {
            string current = GetPath();
            string path = await ResolvePath(GetPath());
            if (path != null && current != path)
            {
                SetPath(path);
            }
        }

        /// <summary>
        /// Trimmed, so PathChanged and ResolvePath never see leading or trailing spaces.
        /// </summary>
        public string GetPath()
        {
            return PathTextBox.Text.Trim();
        }

        public void SetPath(string path)
        {
            PathTextBox.Text = path;
            UpdateButtonStates();
        }

        public LocationItem GetModel()
        {
            return model;
        }

        public void SetModel(LocationItem value)
        {
            model = value;
            UpdateButtonStates();
        }

        /// <summary>
        /// Null whenever no model is set.
        /// </summary>
        public ILocation Location
        {
            get
            {
                return GetModel()?.Location;
            }
        }

        /// <summary>
        /// A local file system opens a file dialog and returns without awaiting. A network location
        /// awaits the dialog service. Any other type browses through a data connector. Each
        /// fallback returns the input path unchanged, which the pick handler treats as no change.
        /// </summary>
        private async Task<string> ResolvePath(string path)
        {
            switch (Location.LocationType)
            {
                case LocationType.LocalFileSystem:
                    {
                        return FileDialogs.dvw(ResourceStrings.hzz(-1197711441), true, path);
                    }
                case LocationType.Network:
                    {
                        return await FileDialogService.mvy(path, PathTextBox, true);
                    }
                default:
                    {
                        if (Location is ILocationWithDataConnector connectorLocation)
                        {
                            DataConnectorBase connector = await connectorLocation.GetConnectorAsync(CancellationToken.None);
                            if (connector == null)
                                return path;

                            // Without partitions this is an empty string. With partitions but no
                            // current partition it is null.
                            string partition = Location.HasPartitions ? Location.Partition?.Name : string.Empty;

                            ISet<FileManagerCapability> capabilities = await Location.GetCapabilities(CancellationToken.None);

                            // Both checks must pass. Otherwise a message is shown and the caller's
                            // path comes back unchanged.
                            if (!BrowseService.kdj(connector) || !capabilities.Contains(FileManagerCapability.CanNavigateDirectoryStructure))
                            {
                                MessageDisplay.jdc(Localizer.Localize<LocationPathBox>(ResourceStrings.hzz(-1197497531)), this);
                                return path;
                            }

                            // The options carry the starting path, the partition and the window
                            // that owns this control.
                            return await BrowseService.kdi(
                                connector,
                                BrowseService.tr.kei().kep().kek(path).kej(partition).ken(Window.GetWindow(this)),
                                CancellationToken.None);
                        }
                        else
                        {
                            return path;
                        }
                    }
            }
        }

        protected void RaiseBrowseRequested(EventArgs e)
        {
            BrowseRequested?.Invoke(this, e);
        }

        protected void RaiseClearRequested(EventArgs e)
        {
            ClearRequested?.Invoke(this, e);
        }

        protected void RaisePathChanged(StringEventArgs e)
        {
            PathChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the string so the text-changed handler can raise the event with just the current
        /// path.
        /// </summary>
        protected void RaisePathChanged(string path)
        {
            RaisePathChanged(new StringEventArgs(path));
        }

        public event EventHandler BrowseRequested;

        public event EventHandler ClearRequested;

        public event StringEventHandler PathChanged;
    }

    internal sealed class TableauTaskCollection : SortableCollection<TableauTask>
    {
        public TableauTaskCollection()
        {
            ctg(ResourceStrings.hzz(-1197695628));
            cti(ResourceStrings.hzz(-1197617730));
            ctc(ResourceStrings.hzz(-1197691700));
            cte(ResourceStrings.hzz(-1197691716));

            // Uses the same resource key as the third setup call above.
            cut(ResourceStrings.hzz(-1197691700));

            cur(true);
        }

        /// <summary>
        /// The existing tasks are copied into a new list ordered by TaskType and then Name, so the
        /// source sequence is not reordered. The insert call gets that list, the comparer, false
        /// and zero.
        /// </summary>
        public void InsertSorted(IEnumerable<TableauTask> tasks, TableauTask task)
        {
            List<TableauTask> sorted = tasks
                .OrderBy((TableauTask s) => s.TaskType)
                .ThenBy((TableauTask s) => s.Name)
                .ToList();

            ctw(sorted, task, new TableauTaskComparer(), false, 0);
        }
    }
}
