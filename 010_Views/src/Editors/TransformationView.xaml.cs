/*
 * A WPF user control that binds to itself and shows transformations through a ViewContext built
 * from either a whole project or a single transformation. State for a transformation arrives
 * through ApplyValue. Before the control is loaded, that state is held in a dictionary keyed by
 * transformation, and the Loaded handler replays and clears it. Once loaded, the state goes
 * straight to the item control in ItemsHost whose view model wraps that transformation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Transformations;
using System.Windows.Threading;


namespace Editors
{
    /// <summary>
    /// Interaction logic for TransformationView.xaml
    /// </summary>
    internal sealed partial class TransformationView : UserControl
    {
        /// <summary>
        /// States that arrived before loading, one per transformation; only the latest state for
        /// each key survives.
        /// </summary>
        Dictionary<TransformationBase, ItemState> pendingRestrictions = new Dictionary<TransformationBase, ItemState>();

        public TransformationView()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        #region public properties

        public ViewContext Context
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Is invoked when the form is loaded.
        /// </summary>
        void TransformationView_Loaded(object sender, RoutedEventArgs e)
        {
            // IsLoaded is now true, so each replayed call goes straight to the item control
            // instead of being queued again.
            foreach (var kvp in pendingRestrictions)
            {
                this.ApplyValue(kvp.Key,kvp.Value);
            }
            pendingRestrictions.Clear();
        }

        /// <summary>
        /// Show the transformations in the list.
        /// </summary>
        public void SetProject(Project project)
        {
            this.Context = new ViewContext(project);
            // Resetting DataContext to null and back forces every binding to re-read the new
            // Context, which raises no change notification of its own.
            this.DataContext = null;
            this.DataContext = this;
        }

        public void SetTransformation(TransformationBase transform)
        {
            this.Context = new ViewContext(transform);
            this.DataContext = null;
            this.DataContext = this;
        }

        /// <summary>
        /// Pass the given state to the control that shows the given transformation.
        /// </summary>
        public void ApplyValue(TransformationBase query, ItemState satisfiedRestrictions)
        {
            if (!this.IsLoaded)
            {
                // A repeated transformation overwrites its earlier pending state rather than
                // adding a second entry.
                if (this.pendingRestrictions.ContainsKey(query)) { this.pendingRestrictions[query] = satisfiedRestrictions; }
                else { pendingRestrictions.Add(query, satisfiedRestrictions); }
                return;
            }
            // SingleOrDefault throws if two view models wrap the same model.
            var transform = this.Context.TransformationsVM.SingleOrDefault(v => v.Model == query);
            var ctrl = WpfUtil.FindItemControl<IItemControl>(this.ItemsHost, transform, "{5ba391fe-f0b2-48d0-9be2-dd06159ff12c}",false);
            // If no matching control is found, the state is dropped, not queued.
            if (ctrl != null)
            {
                ctrl.ChangeRestrictions(query, satisfiedRestrictions);
            }
        }
    }
}
