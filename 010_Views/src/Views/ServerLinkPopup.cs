using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

#pragma warning disable CS0067
#pragma warning disable IDISP001
#pragma warning disable IDISP004
#pragma warning disable IDISP005

namespace Views
{
    /// <summary>
    /// Toggle button that opens a drop-down of server links below itself and forwards the link the
    /// user picks as ServerLinkSelected.
    /// </summary>
    internal sealed class ServerLinkPopup : ImageToggleButton
    {
        private ServerLinkCollection __ServerLinks;
        private ServerLink __SelectedServerLink;
        #region Events

        private readonly global::ServerLinkPopup BindableCollection_;
        public event ObjectEventHandler<ServerLink> ServerLinkSelected;

        protected void OnServerLinkSelected(ObjectEventArgs<ServerLink> e)
        {
            ServerLinkSelected?.Invoke(this, e);
        }

        #endregion Events

        public ServerLinkPopup()
        {
            // The popup is anchored under this button. It is created once here and reused on every
            // open.
            this.BindableCollection_ = new global::ServerLinkPopup { PlacementTarget = this, Placement = PlacementMode.Bottom };
            this.BindableCollection_.AddSelectionHandler(new ObjectEventHandler<ServerLink>(BindableCollection_Select));
            // When the popup closes by any means, the toggle is reset unless the pointer is still
            // over the button.
            this.BindableCollection_.Closed += BindableCollection_Closed;

            // Keeps the popup at least as wide as the button.
            this.SizeChanged += Settings_SizeChanged;
        }

        private void BindableCollection_Closed(object sender, System.EventArgs e)
        {
            this.ResetCheckedIfNotHovered();
        }

        public ServerLinkCollection GetServerLinks()
        {
            return this.__ServerLinks;
        }

        public void SetServerLinks(ServerLinkCollection serverLinks)
        {
            this.__ServerLinks = serverLinks;
        }

        public ServerLink GetSelectedServerLink()
        {
            return this.__SelectedServerLink;
        }

        /// <summary>
        /// Only stores the link. No ServerLinkSelected event is raised here.
        /// </summary>
        public void SetSelectedServerLink(ServerLink serverLink)
        {
            this.__SelectedServerLink = serverLink;
        }

        private void Settings_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (this.BindableCollection_ != null)
            {
                this.BindableCollection_.MinWidth = e.NewSize.Width;
            }
        }

        /// <summary>
        /// With a null or empty link collection nothing opens. Otherwise the current selection is
        /// handed over, so the popup can show it.
        /// </summary>
        public override void HandleChecked()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetServerLinks()))
            {
                return;
            }

            // As the other drop-down toggles (FacetMenuHost, DataConnectorMenuItem), a Cancelling
            // handler may keep the popup closed.
            var args = new System.ComponentModel.CancelEventArgs();
            OnCancelRequested(args);
            if (args.Cancel)
            {
                return;
            }

            this.BindableCollection_.ShowLinks(GetServerLinks(), GetSelectedServerLink());
            this.BindableCollection_.IsOpen = true;
        }

        public override void HandleUnchecked()
        {
            if (this.BindableCollection_ != null && this.BindableCollection_.IsOpen)
            {
                this.BindableCollection_.IsOpen = false;
            }
        }

        private void BindableCollection_Select(object sender_, ObjectEventArgs<ServerLink> args_)
        {
            this.OnServerLinkSelected(args_);
        }
    }
}
