using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Actions;

namespace Views
{
    /// <summary>
    /// Interaction logic for ActionIconView.xaml.
    /// </summary>
    internal sealed partial class ActionIconView : UserControl
    {
        #region private fields

        /// <summary>
        /// The visual state.
        /// </summary>
        private IconState state;
               
        /// <summary>
        /// Whether the alternate icon is shown.
        /// </summary>
        private bool useAlternateIcon;

        /// <summary>
        /// Popup shared by all instances.
        /// </summary>
        private static ActionPopup globalTooltip;

        #endregion
        
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionIconView"/> class.
        /// </summary>
        public ActionIconView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The action register.
        /// </summary>
        public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(
            "Action",
            typeof(ActionBase),
            typeof(ActionIconView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ActionChangedCallback));

        #endregion

        #region public methods
                
        /// <summary>
        /// The set action.
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        public void SetAction(ActionBase action)
        {
            this.Action = action;
            // Every new action starts in the Collapsed state: faded to 30% opacity with the frame
            // hidden.
            this.SetState(IconState.Collapsed);

            // Both images are rebuilt from the new action. This overwrites any alternate icon set
            // earlier through SetUseAlternateIcon, while useAlternateIcon stays true.
            this.primaryIcon.Source = ActionDisplayNames.GetImageSource(action);
            this.secondaryIcon.Source = ActionImages.GetStatusImage(action);
        }

        /// <summary>
        /// The get state.
        /// </summary>
        /// <returns>
        /// Returns the icon state.
        /// </returns>
        public IconState GetState()
        {
            return this.state;
        }

        /// <summary>
        /// This set the visual state of the control.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void SetState(IconState value)
        {
            this.state = value;

            // Each state sets only some visuals. rootCanvas.Background is set by Selected and
            // Current only, so going to UnSelected or Collapsed keeps the last highlight colour.
            if (this.GetState() == IconState.Selected)
            {
                this.actionFrame.Visibility = Visibility.Collapsed;
                this.rootCanvas.Background = (Brush)this.FindResource("SelectedActionItemColor");
                this.primaryIcon.Opacity = 1;

                // In the Selected state, an action with an error has its primary image fetched
                // again so the icon matches the action's current condition.
                if (ActionDisplayNames.HasError(this.Action))
                {
                    this.primaryIcon.Source = ActionDisplayNames.GetImageSource(this.Action);
                }

                return;
            }

            if (this.GetState() == IconState.UnSelected)
            {
                this.actionFrame.Visibility = Visibility.Visible;
                this.primaryIcon.Opacity = 1;

                return;
            }

            if (this.GetState() == IconState.Collapsed)
            {
                this.actionFrame.Visibility = Visibility.Collapsed;
                // Collapsed actions are drawn at 30% opacity; every other state uses full opacity.
                this.primaryIcon.Opacity = .3;

                return;
            }

            if (this.GetState() == IconState.Current)
            {
                this.actionFrame.Visibility = Visibility.Collapsed;
                this.rootCanvas.Background = (Brush)this.FindResource("CurrentActionItemColor");
                this.primaryIcon.Opacity = 1;     
            }
        }
               
     
        /// <summary>
        /// Gets whether the alternate icon is shown.
        /// </summary>
        /// <returns>
        /// True if the alternate icon is shown.
        /// </returns>
        public bool GetUseAlternateIcon()
        {
            return this.useAlternateIcon;
        }

        /// <summary>
        /// Sets whether the alternate icon is shown.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void SetUseAlternateIcon(bool value)
        {
            this.useAlternateIcon = value;
            // When the alternate icon is turned off, the status image is rebuilt from the current
            // Action, not restored from a cached copy.
            this.secondaryIcon.Source = this.useAlternateIcon ? ResourceImages.Load("ActionItemCheckBoxActive") : ActionImages.GetStatusImage(this.Action);
        }

        /// <summary>
        /// Gets the popup shared by all instances.
        /// </summary>
        /// <returns>
        /// The shared popup.
        /// </returns>
        public static ActionPopup GetSharedPopup()
        {
            return globalTooltip;
        }

        #endregion

        /// <summary>
        /// Sets the popup shared by all instances.
        /// </summary>
        /// <param name="popup">
        /// The popup.
        /// </param>
        private static void SetSharedPopup(ActionPopup popup)
        {
            globalTooltip = popup;
        }
               
        /// <summary>
        /// The on mouse enter.
        /// </summary>
        /// <param name="e">
        /// The event args.
        /// </param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // One popup serves every ActionIconView and is created the first time any icon is
            // hovered. Hovering a different icon points the same popup at that icon's action.
            if (GetSharedPopup() == null)
            {
                SetSharedPopup(new ActionPopup
                {
                    Placement = PlacementMode.Mouse
                });
            }

            GetSharedPopup().AcknowledgeHover(this.Action);
        }

        /// <summary>
        /// The on mouse leave.
        /// </summary>
        /// <param name="e">
        /// The event args.
        /// </param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The null check covers a mouse leave that arrives before any hover has created the
            // popup.
            GetSharedPopup()?.RemoveNotification();

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The on preview mouse down.
        /// </summary>
        /// <param name="e">
        /// The event args.
        /// </param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Any mouse press dismisses the hover popup before the click is handled.
            GetSharedPopup()?.RemoveNotification();

            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// The action changed callback.
        /// </summary>
        /// <param name="d">
        /// The dependency object.
        /// </param>
        /// <param name="e">
        /// The args.
        /// </param>
        private static void ActionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ActionIconView)d).SetAction((ActionBase)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        public ActionBase Action
        {
            get
            {
                return (ActionBase)this.GetValue(ActionProperty);
            }

            set
            {
                this.SetValue(ActionProperty, value);
            }
        }
    }
}
