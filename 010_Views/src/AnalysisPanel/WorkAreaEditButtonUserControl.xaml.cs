/*
 * List control for a model object's actions. It exposes ModelObject as a dependency property. It
 * also offers two methods that find the item control for a given action in ItemsHost, then either
 * change its display mode or expand its editor. Both methods do nothing before the control is
 * loaded, when the action is null, or when no matching item control exists.
 */
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace AnalysisPanel
{
    /// <summary>
    /// Interaction logic for WorkAreaEditButtonUserControl.xaml
    /// </summary>
    internal sealed partial class ActionListView : UserControl
    {
        /// <summary>
        /// BindsTwoWayByDefault makes bindings that give no Mode write changes back to their
        /// source.
        /// </summary>
        public static readonly DependencyProperty ModelObjectProperty =
            DependencyProperty.Register(
                "ModelObject",
                typeof(ModelObject),
                typeof(ActionListView),
                new FrameworkPropertyMetadata(
                    default(ModelObject), /*default value*/
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ActionListView()
        {
            this.InitializeComponent();
        }

        public ModelObject ModelObject
        {
            get { return (ModelObject)this.GetValue(ModelObjectProperty); }
            set { this.SetValue(ModelObjectProperty, value); }
        }

        public void SetItemState(ActionBase action, ItemDisplayMode displayMode)
        {
            if (this.IsLoaded && action != null)
            {
                // Looks up the item control showing this action by matching it through the
                // "ModelObject" property in ItemsHost.
                var actionItemControl = WpfUtil.FindItemControl<ActionItemControl>(this.ItemsHost, action, "ModelObject", treatStringAsSimpleObject: true);
                if (actionItemControl != null)
                {
                    actionItemControl.SetDisplayMode(displayMode);
                }
            }
        }

        public void ActivateItem(ActionBase action)
        {
            if (this.IsLoaded && action != null)
            {
                var actionItemControl = WpfUtil.FindItemControl<ActionItemControl>(this.ItemsHost, action, "ModelObject", treatStringAsSimpleObject: true);
                if (actionItemControl != null)
                {
                    // Passing true expands the action's editor instead of toggling it closed.
                    actionItemControl.ToggleExpandCollapseActionEditor(true);
                }
            }
        }
    }
}
