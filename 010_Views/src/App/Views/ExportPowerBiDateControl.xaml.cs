/*
 * Hosts an editable list of TypifiedPath items bound to a TypifiedPathCollection given through
 * SetPaths, with each item shown by a TypifiedFilePathControl. Whenever item containers are
 * generated, it copies its parameter name, file filter, dialog title and dataset column names into
 * every realized item control. ValidateAllPaths and ValidateAllRelativePaths then ask those
 * controls in turn and stop at the first failure. Adding or removing a path raises both
 * PathsChanged and the content-changed handler, while a text box losing focus raises only the
 * latter.
 */
using Morph.CSContracts.Actions;
using Morph.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ExportPowerBiDateControl.xaml
    /// </summary>
    internal sealed partial class TypifiedPathsControl : UserControl
    {
        /// <summary>
        /// Dataset whose column names are handed to each item control; it is read only in
        /// OnItemsGeneratorStatusChanged, so it must be set before containers are generated to
        /// reach them.
        /// </summary>
        private Morph.CSContracts.MetaDataset _metaDataset;

        private string _newParameterName = "@morphUserInput";
        /// <summary>
        /// File dialog filter in pipe-separated description and pattern pairs, defaulting to .pbix
        /// files with an all-files fallback.
        /// </summary>
        private string _filter = "PowerBI files (*.pbix)|*.pbix|All files (*.*)|*.*";
        private string _dialogTitle = "Select a Power BI File";
        /// <summary>
        /// Holds the value exposed by GetParameterName and SetParameterName, which ValidateAllPaths
        /// passes to each item control.
        /// </summary>
        private string _path = "";

        public TypifiedPathsControl()
        {
            InitializeComponent();
            // Settings can reach item controls only once their containers exist, hence the
            // generator hook; the Items hook reacts to paths being added or removed.
            this.PathItems.ItemContainerGenerator.StatusChanged += this.OnItemsGeneratorStatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.PathItems.Items).CollectionChanged += this.OnItemsCollectionChanged;
        }

        public event EventHandler PathsChanged;

        public Morph.CSContracts.MetaDataset GetMetaDataset()
        {
            return this._metaDataset;
        }

        public void SetMetaDataset(Morph.CSContracts.MetaDataset value)
        {
            this._metaDataset = value;
        }

        public string NewParameterName
        {
            get
            {
                return this._newParameterName;
            }
            set
            {
                this._newParameterName = value;
            }
        }

        public string Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                this._filter = value;
            }
        }

        public string DialogTitle
        {
            get
            {
                return this._dialogTitle;
            }
            set
            {
                this._dialogTitle = value;
            }
        }

        private void OnItemsGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (this.PathItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Runs for every item after each generation pass, so newly added paths get the
                // same parameter name, filter, title and columns as existing ones.
                foreach (var datePath in this.PathItems.Items.Cast<Morph.CSContracts.TypifiedPath>())
                {
                    var control = Morph.CSContracts.Util.WpfUtil.FindItemControl<TypifiedFilePathControl>(this.PathItems, datePath, "datePath", true);
                    if (control != null)
                    {
                        control.NewParameterName = this.NewParameterName;
                        control.Filter = this.Filter;
                        control.DialogTitle = this.DialogTitle;
                        control.GetColumnNamesFromMetaDataset(this.GetMetaDataset());
                    }
                }
            }
        }

        private void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                this.btnAdd_UpdateVisibility();
            }
        }

        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // GetPaths casts ItemsSource, so SetPaths must have been called before a path can be
            // added.
            this.GetPaths().Add(new Morph.CSContracts.TypifiedPath(false));

            // tell application that the form has changed:
            this.RaisePathsChanged(EventArgs.Empty);
            this.RaiseChanged(EventArgs.Empty);
        }

        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Morph.Controls.ImageButton button = (Morph.Controls.ImageButton)sender;
            this.GetPaths().Remove((Morph.CSContracts.TypifiedPath)button.Tag);

            // tell application that the form has changed:
            this.RaisePathsChanged(EventArgs.Empty);
            this.RaiseChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Text edits are reported only when focus leaves, and without PathsChanged because the set
        /// of paths did not change.
        /// </summary>
        private void txt_LostFocus(object sender, EventArgs e)
        {
            // tell application that the form has changed:
            this.RaiseChanged(EventArgs.Empty);
        }

        private void btnAdd_UpdateVisibility()
        {
        }

        public bool ValidateAllPaths()
        {
            foreach (var datePath in this.GetPaths())
            {
                // Paths whose item control is not found are skipped rather than failing
                // validation.
                var control = Morph.CSContracts.Util.WpfUtil.FindItemControl<TypifiedFilePathControl>(this.PathItems, datePath, "datePath", false);
                if (control != null)
                {
                    // The first invalid path stops validation, so later paths are not checked.
                    if (!control.Validate(this.GetParameterName(), null))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool ValidateAllRelativePaths()
        {
            foreach (var datePath in this.GetPaths())
            {
                var control = Morph.CSContracts.Util.WpfUtil.FindItemControl<TypifiedFilePathControl>(this.PathItems, datePath, "datePath", false);
                if (control != null)
                {
                    if (!control.ValidateRelativePath())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public TypifiedPathCollection GetPaths()
        {
            // Returns null until SetPaths has been called; the cast expects ItemsSource to be set
            // only through SetPaths.
            return (TypifiedPathCollection)this.PathItems.ItemsSource;
        }

        public void SetPaths(TypifiedPathCollection value)
        {
            // Clearing ItemsSource first forces a rebind even when the same collection is passed
            // again, so containers are regenerated and OnItemsGeneratorStatusChanged pushes the
            // current settings again.
            this.PathItems.ItemsSource = null;
            this.PathItems.ItemsSource = value;

            this.btnAdd_UpdateVisibility();
        }

        public string GetParameterName()
        {
            return this._path;
        }

        public void SetParameterName(string value)
        {
            this._path = value;
        }

        public string FilePath
        {
            get
            {
                // Reads and writes the PathInput text box directly, separate from the path list.
                return this.PathInput.Text;
            }
            set
            {
                this.PathInput.Text = value;
            }
        }

        protected string LocalizeText(string itemKey)
        {
            return Morph.CSContracts.Localization.Localizer.Localize(this, itemKey) ?? string.Empty;
        }

        private EventHandler _contentChangedHandler = null;

        /// <summary>
        /// Adds the handler with a compare-and-swap loop that retries until the field still holds
        /// the delegate the combination was built from, so concurrent add and remove calls cannot
        /// drop each other's handlers.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler initialHandler;
            EventHandler observedHandler = this._contentChangedHandler;
            do
            {
                initialHandler = observedHandler;
                EventHandler newHandler = (EventHandler)Delegate.Combine(initialHandler, handler);
                observedHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                    ref this._contentChangedHandler, newHandler, initialHandler);
            }
            while ((object)observedHandler != (object)initialHandler);
        }

        /// <summary>
        /// Same retry loop as AddChangedHandler, using Delegate.Remove; removing a handler that is
        /// not registered leaves the delegate unchanged.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler initialHandler;
            EventHandler observedHandler = this._contentChangedHandler;
            do
            {
                initialHandler = observedHandler;
                EventHandler newHandler = (EventHandler)Delegate.Remove(initialHandler, handler);
                observedHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                    ref this._contentChangedHandler, newHandler, initialHandler);
            }
            while ((object)observedHandler != (object)initialHandler);
        }

        protected void RaiseChanged(EventArgs e)
        {
            if (this._contentChangedHandler != null)
            {
                this._contentChangedHandler(this, e);
            }
        }

        /// <summary>
        /// Raised only when a path is added or removed, unlike RaiseChanged, which also fires when
        /// a text box loses focus.
        /// </summary>
        protected void RaisePathsChanged(EventArgs e)
        {
            this.PathsChanged?.Invoke(this, e);
        }
    }
}
