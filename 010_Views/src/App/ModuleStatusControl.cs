/*
 * Shows the module's connection state to a space as one of four views that are built once, and
 * swaps the control's Content whenever that state changes. The constructor creates every view up
 * front. UpdateUI reads the current status, fills in the texts that vary and picks the view to
 * show. Attach draws the current state and then subscribes to the two module events, whose
 * handlers just call UpdateUI again. Each Attach needs a matching Detach, or the handlers stay
 * registered.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    internal sealed class ModuleStatusControl : UserControl
    {
        // FIELDS
        //
        private StackPanel flowDocPanel;
        private StackPanel normalPanel;
        private TextBlock noSpacetextBlock;
        private TextBlock offlineTextBlock;
        /// <summary>
        /// The busy indicator is the only view with running state, so UpdateUI has to start and
        /// stop it explicitly.
        /// </summary>
        private BusyIndicator busyIndicator = new BusyIndicator();

        // METHODS
        //
        public ModuleStatusControl()
        {
            // This is the "connecting" view: the busy indicator plus a label, laid out side by
            // side.
            this.flowDocPanel = ControlFactory.BuildStackPanel(Orientation.Horizontal, null, null);
            this.flowDocPanel.Children.Add(this.busyIndicator);
            this.flowDocPanel.Children.Add(ControlFactory.BuildTextBlock("Connecting...", new Thickness(5.0, 0.0, 0.0, 0.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null));
            this.normalPanel = ControlFactory.BuildStackPanel(Orientation.Horizontal, null, null);
            // The space image filename is read only once, here, so later updates change only the
            // tooltip of this panel.
            this.normalPanel.Children.Add(ControlFactory.BuildImage(ModuleContext.GetCurrentSpaceImageFilename(), 16.0, 16.0, null, HorizontalAlignment.Left, VerticalAlignment.Center, null));
            this.normalPanel.Children.Add(ControlFactory.BuildTextBlock("Connected", new Thickness(5.0, 0.0, 0.0, 0.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null));
            // Starts empty; UpdateUI sets its text each time the status is SpaceNotConnected.
            this.noSpacetextBlock = ControlFactory.BuildTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null);
            this.offlineTextBlock = ControlFactory.BuildTextBlock("Not Connected", null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null);
            this.offlineTextBlock.ToolTip = "This workflow does not interact with SharePoint.";
        }

        public void Attach()
        {
            // Rendering before subscribing makes the control show the current status at once,
            // instead of staying empty until the first event arrives.
            this.UpdateUI();
            ModuleEvents.AddSpaceConnectionChangedHandler(new EventHandler(this.ApplicationEngine_ConnectionChanged));
            ModuleEvents.AddSpaceDefinitionChangedHandler(new EventHandler(this.ApplicationEngine_DefaultSpaceChanged));
            return;
        }

        public void Detach()
        {
            // Fresh delegates are enough for removal because delegates compare equal by target and
            // method, so these match the ones added in Attach.
            ModuleEvents.RemoveSpaceConnectionChangedHandler(new EventHandler(this.ApplicationEngine_ConnectionChanged));
            ModuleEvents.RemoveSpaceDefinitionChangedHandler(new EventHandler(this.ApplicationEngine_DefaultSpaceChanged));
            return;
        }

        private void ApplicationEngine_ConnectionChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
            return;
        }

        private void ApplicationEngine_DefaultSpaceChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
            return;
        }

        private void UpdateUI()
        {
            // Stops the indicator for every status except connecting, so leaving that state halts
            // the animation; the connecting case starts it again below.
            if (ModuleEvents.GetSpaceConnectionStatus() != SpaceConnectionStatusEnum.ConnectingToSpace)
            {
                this.busyIndicator.Stop();
            }
            // The status is read a second time here. Any value not listed in the switch leaves
            // Content unchanged.
            switch (ModuleEvents.GetSpaceConnectionStatus())
            {
                case SpaceConnectionStatusEnum.SpaceNotUsed:
                    this.Content = this.offlineTextBlock;
                    break;

                case SpaceConnectionStatusEnum.ConnectingToSpace:
                    this.busyIndicator.Start();
                    this.Content = this.flowDocPanel;
                    break;

                case SpaceConnectionStatusEnum.SpaceNotConnected:
                    // Example: if the selected space name is "Sales", the text becomes "Current
                    // space: Sales".
                    this.noSpacetextBlock.Text = "Current space: " + ModuleEvents.GetCurrentApplication().SelectedSpaceName;
                    this.Content = this.noSpacetextBlock;
                    break;

                case SpaceConnectionStatusEnum.ConnectedToSpace:
                    // The tooltip is refreshed on every update, so it always shows the latest
                    // connection description.
                    this.normalPanel.ToolTip = ModuleEvents.GetSpaceConnectionDescription();
                    this.Content = this.normalPanel;
                    break;
            }
            return;
        }
    }
}
