/*
 * Shows one server link as a label and, through IsSelected, toggles a selection marker.
 */
using Morph.CSContracts.ServerLink;

namespace Views;

sealed partial class ServerLinkView {
    private ServerLink _link;
    private bool _isSelected;

    public ServerLinkView() {
        InitializeComponent();
    }

    public ServerLink GetServerLink() {
        return _link;
    }

    public void SetServerLink(ServerLink value) {
        // The value must not be null, because its Label is read right away.
        _link = value;
        bool hasLabel = !string.IsNullOrEmpty(_link.Label);
        // An empty label falls back to HostAndPort. With a label, HostAndPort moves to the
        // tooltip.
        LabelText.Text = hasLabel ? _link.Label : _link.HostAndPort;
        if (hasLabel) {
            LabelText.ToolTip = _link.HostAndPort;
        }
    }

    public bool IsSelected {
        get { return _isSelected; }
        set {
            _isSelected = value;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(_isSelected, SelectionPath);
        }
    }
}
