/*
 * Shows one transformation action as an icon whose look follows a progress state. Setting the
 * Action dependency property, in code or through two-way binding, runs OnActionChanged, which
 * resets the control to NotStarted and loads the action's icon. Callers then move it through
 * states with ApplyState, which reads Action again when a completed action has its own icon.
 */
namespace Views {
    internal sealed partial class ActionWrapControl : System.Windows.Controls.UserControl {
        private ActionState state;
        public ActionWrapControl() {
            this.InitializeComponent();
        }
        /// <summary>
        /// Registered with a change callback, so every new value, null included, goes through
        /// UpdateForAction; bindings are two-way unless the binding itself says otherwise.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ActionProperty = System.Windows.DependencyProperty.Register(StringTable.Lookup(1419660732), typeof(Morph.CSContracts.Transformations.ActionBase), typeof(ActionWrapControl), new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnActionChanged)));
        private ActionState GetStateField() {
            return this.state;
        }
        private void SetStateField(ActionState e) {
            this.state = e;
        }
        public void UpdateForAction(Morph.CSContracts.Transformations.ActionBase e) {
            // Any new action starts dimmed with the badge hidden; the background is not reset
            // here, so a colour left by an earlier Completed or Failed state stays.
            this.ApplyState(ActionState.NotStarted);
            this.IconImage.Source = ActionIcons.GetIcon(e);
            // A null action leaves the icon without a tooltip.
            this.IconImage.ToolTip = (e != null) ? e.DisplayName : null;
        }
        public ActionState GetState() {
            return this.GetStateField();
        }
        public void ApplyState(ActionState e) {
            this.SetStateField(e);
            // Each state sets badge visibility and icon opacity; only Completed and Failed change
            // the background, using brushes looked up as resources, and FindResource throws if
            // such a key is not found.
            if((this.GetState() == ActionState.Completed)) {
                this.StatusBadge.Visibility = System.Windows.Visibility.Collapsed;
                this.BackgroundCanvas.Background = ((System.Windows.Media.Brush)(this.FindResource(StringTable.Lookup(1419715812))));
                this.IconImage.Opacity = 1;
                // Completed swaps in the icon for the current Action when one exists; otherwise
                // the icon chosen in UpdateForAction stays.
                if(ActionIcons.HasIcon(this.Action)) {
                    this.IconImage.Source = ActionIcons.GetIcon(this.Action);
                }
            }
            else {
                if((this.GetState() == ActionState.InProgress)) {
                    this.StatusBadge.Visibility = System.Windows.Visibility.Visible;
                    this.IconImage.Opacity = 1;
                }
                else {
                    if((this.GetState() == ActionState.NotStarted)) {
                        this.StatusBadge.Visibility = System.Windows.Visibility.Collapsed;
                        this.IconImage.Opacity = 0.3;
                    }
                    else {
                        if((this.GetState() == ActionState.Failed)) {
                            this.StatusBadge.Visibility = System.Windows.Visibility.Collapsed;
                            this.BackgroundCanvas.Background = ((System.Windows.Media.Brush)(this.FindResource(StringTable.Lookup(1419715713))));
                            this.IconImage.Opacity = 1;
                        }
                    }
                }
            }
        }
        private static void OnActionChanged(System.Windows.DependencyObject e, System.Windows.DependencyPropertyChangedEventArgs v) {
            ((ActionWrapControl)(e)).UpdateForAction(((Morph.CSContracts.Transformations.ActionBase)(v.NewValue)));
        }
        public Morph.CSContracts.Transformations.ActionBase Action {
            get {
                return ((Morph.CSContracts.Transformations.ActionBase)(this.GetValue(ActionWrapControl.ActionProperty)));
            }
            set {
                this.SetValue(ActionWrapControl.ActionProperty, value);
            }
        }
    }
}
