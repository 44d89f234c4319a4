/*
 * Lists the project's modules that contain at least one input action, sorted by name, and sends a
 * dataset to the one the user picks. The owner sets the dataset, listens to SelectionChanged,
 * Accepted and Completed, and calls TrySendToModule. A double click raises Accepted rather than
 * sending anything itself. A successful send switches the main window to the workflow editor and
 * raises Completed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;
#pragma warning disable CS1591

namespace Views
{
    internal sealed partial class ModuleSelectionView : System.Windows.Controls.UserControl
        
    {
        
        private Morph.FSContracts.IDataset dataset;
        
        private Morph.CSContracts.Analysis.AnalysisView analysisView;
        
        public ModuleSelectionView()
        {
            this.InitializeComponent();
            // The list is filled at construction, so the current project must already be reachable
            // through Global.WorkArea when the control is created.
            this.LoadModules();
        }
        
        public Morph.FSContracts.IDataset GetDataset()
        {
            return this.dataset;
        }
        
        public void SetDataset(Morph.FSContracts.IDataset b)
        {
            this.dataset = b;
        }
        
        public Morph.CSContracts.Analysis.AnalysisView GetAnalysisView()
        {
            return this.analysisView;
        }
        
        public void SetAnalysisView(Morph.CSContracts.Analysis.AnalysisView b)
        {
            this.analysisView = b;
        }
        
        public void LoadModules()
        {
            this.ModuleList.Items.Clear();
            // A module qualifies when any of its actions is an InputAction; a module whose actions
            // include no InputAction is left out, however many actions it has.
            List<Module> c = Global.WorkArea.Project.Modules.Where((Module x) => x.Actions.Any((ActionBase y) => (y is InputAction))).OrderBy((Module x) => x.Name).ToList();
            if (c.Count > 0) {
                foreach (Module x in c)
                {
                    this.ModuleList.Items.Add(x);
                }
            }
            // When nothing qualifies, only NoModulesLabel shows. UpdateListVisibility then hides
            // the header and the list and collapses their row to zero height instead of a star
            // share of the space.
            WpfUtil.SetVisibility(c.Count == 0, this.NoModulesLabel);
            this.UpdateListVisibility();
        }
        
        private void UpdateListVisibility()
        {
            bool a = ((this.ModuleList.Items.Count > 0) == true);
            WpfUtil.SetVisibility(a, this.ModulesHeader, this.ModuleList);
            if(a) {
                this.ModuleListRow.Height = new GridLength(1, GridUnitType.Star);
            } else {
                this.ModuleListRow.Height = new GridLength(0);
            }
        }
        
        private void OnModuleListSelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            this.OnSelectionChanged();
        }
        
        public bool TrySendToModule(out InputAction resultingInputAction)
        {
            // The out value stays null on every failure path, including an exception thrown by
            // SendToModule itself.
            resultingInputAction = null;
            try {
                Module module = (this.ModuleList.SelectedItem as Module);
                if((module == null)) {
                    MessageDialogs.ShowError("Please select a module", Window.GetWindow(this));
                    return false;
                }
                // The app mode is switched before the send, so an exception after this point still
                // leaves the workflow editor showing.
                Mouse.OverrideCursor = Cursors.Wait;
                if (Global.MainWindow.AppMode != AppMode.WorkflowEditor)
                {
                    Global.MainWindow.AppMode = AppMode.WorkflowEditor;
                    Global.WorkflowAppControl.HideHomeScreen(true);
                }

                Dataset dataset = ContractsUtil.IDatasetToDataset(this.GetDataset());
                resultingInputAction = Global.WorkArea.SendToModule(module, dataset);
                Mouse.OverrideCursor = null;
                this.Completed?.Invoke(this, EventArgs.Empty);
                return true;
            } catch (Exception ex) {
                Mouse.OverrideCursor = null;
                Global.HandleException(ex, StringTable.ResolveString(548408684), null);
                return false;
            }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised by a double click on a module: the owner sends the dataset there.
        /// </summary>
        public event EventHandler Accepted;

        /// <summary>
        /// Raised once the dataset has been sent to a module.
        /// </summary>
        public event EventHandler Completed;

        private void OnModuleListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ModuleList.SelectedItem is Module)
            {
                this.Accepted?.Invoke(this, EventArgs.Empty);
            }
        }
        
        private void OnSelectionChanged()
        {
            this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
