/*
 * A server space list editor that gathers the spaces of all server links into one sorted list and
 * hands it to the base editor. Each space is stamped with its link's host and port. The comparer
 * is set to take host and port into account when the base editor compares spaces.
 */
using JetBrains.Annotations;
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using System.Linq;


namespace App
{
    internal sealed class ServerSpaceSelector : ListEditorBase<ServerSpace>
    {
        // Construction

        private ServerSpaceComparer ssComparer = new ServerSpaceComparer() { CompareServerHostAndPort = true };

        public ServerSpaceSelector()
        {
            // Design
            this.WithLabel(Strings.LabelServer);
            this.WithLabelWidth(StyleKeys.WidthLabelMedium);
            this.WithHeight(StyleKeys.HeightCell);
            this.WithWidth(StyleKeys.WidthMedium);
            this.WithBackgroundBrush(Brushes.CellBackgroundBrushKey);
            this.AllwaysKeepComboBoxTextBoxEditable(true);
        }

        // Contract

        public void LoadServerSpaces(ServerLinkCollection serverLinks, [CanBeNull] string authCert, [CanBeNull] string certPw)
        {
            System.Collections.Generic.List<ServerSpace> list = new System.Collections.Generic.List<ServerSpace>();
            foreach (ServerLink serverLink in serverLinks)
            {
                foreach (ServerSpace ss in serverLink.Spaces)
                {
                    // This assignment changes the space objects held by the link collection
                    // itself.
                    ss.ServerHostAndPort = serverLink.HostAndPort;
                    list.Add(ss);
                }
            }
            // Sorted by display name, then by host and port where display names match.
            list = list.OrderBy(x => x.DisplayName).ThenBy(x => x.ServerHostAndPort).ToList();

            ServerSpace providedServerSpace = null;
            // A space built from the certificate and password is passed only when both are
            // non-empty; otherwise null is passed.
            if (!string.IsNullOrEmpty(authCert) && !string.IsNullOrEmpty(certPw))
            {
                providedServerSpace = new ServerSpace(certPw, authCert);
            }

            this.UpdateItems(list, providedServerSpace, this.ssComparer, false, 0);
        }
    }
}
