/*
 * Presents a toggle button that, when checked, opens a popup of data connectors below itself and
 * closes it when unchecked. Before opening, handlers of the cancel request can veto the popup.
 * Clicking an entry in the popup opens the edit dialog for that connector. When the popup closes,
 * ResetCheckedIfNotHovered is called so the toggle state can follow the popup.
 */
using System;

namespace Views
{
    internal sealed class DataConnectorMenuItem : ImageToggleButton
    {
        /// <summary>
        /// Created once per button and reused for every open, so its Closed and ItemClickCallback
        /// hooks are wired only once.
        /// </summary>
        private readonly Morph.Capabilities.UseDataConnector.UseDataConnectorPopup popupList = new Morph.Capabilities.UseDataConnector.UseDataConnectorPopup();

        public DataConnectorMenuItem()
        {
            Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548654424));
            Text = ResourceStrings.ResolveString(548654461);
            LayoutOrientation = System.Windows.Controls.Orientation.Vertical;
            ImageMargin = 2;
            SetIconMargin(3);

            popupList.Closed += new System.EventHandler(PopupList_Closed);
            popupList.ItemClickCallback = new Action<int>(OnItemClick);
        }


        private void PopupList_Closed(object? sender, EventArgs e) =>
            ResetCheckedIfNotHovered();


        /// <summary>
        /// The popup passes the clicked index; the dialog is owned by whichever window currently
        /// hosts this button.
        /// </summary>
        private void OnItemClick(int index) =>
            ProjectDataConnectorEditDialog.ShowEditDialog(
                popupList.GetDataConnector(index),
                System.Windows.Window.GetWindow(this));


        public override void HandleChecked()
        {
            // Opening only when closed keeps a repeated Checked from re-initializing a popup that
            // is already showing.
            if (popupList is not null && !popupList.IsOpen)
            {
                var args = new System.ComponentModel.CancelEventArgs();

                OnCancelRequested(args);

                if (args.Cancel)
                    return;

                popupList.PlacementTarget = this;
                popupList.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                popupList.IsOpen = true;

                // The list is rebuilt from the current project on each open, so it reflects the
                // project as it is at that moment.
                popupList.Initialize(Morph.Global.Project);
            }
        }


        public override void HandleUnchecked()
        {
            if (popupList is not null && popupList.IsOpen)
            {
                popupList.IsOpen = false;
            }
        }
    }
}
