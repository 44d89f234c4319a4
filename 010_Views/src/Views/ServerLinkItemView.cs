/*
 * Displays one server link as a selectable list item, captioned with the link's label or, if that
 * is null or empty, its host and port; IsSelected shows or hides the selection indicator.
 */
namespace Views;

using Morph.Wpf.Common.Utils;

using ServerLink = Morph.CSContracts.ServerLink.ServerLink;

internal sealed partial class ServerLinkItemView : SelectableItemBase {
	private ServerLink serverLink;
	private bool isSelected;
	public ServerLinkItemView() {
		InitializeComponent();
	}
	public ServerLink GetServerLink() {
		return serverLink;
	}
	public void SetServerLink(ServerLink link) {
		serverLink = link;
		bool hasLabel = !string.IsNullOrEmpty(serverLink.Label);
		LabelText.Text = hasLabel ? serverLink.Label : serverLink.HostAndPort;
		// When a label is shown, the host and port stay reachable as the tooltip.
		if (hasLabel) {
			LabelText.ToolTip = serverLink.HostAndPort;
		}
	}
	public bool IsSelected {
		get {
			return isSelected;
		}
		set {
			isSelected = value;
			WpfUtil.SetVisibility(isSelected, new System.Windows.UIElement[] { SelectionIndicator });
		}
	}
}
