/*
 * Shows a scrolling list of server links in a popup that closes on an outside click. ShowLinks
 * rebuilds the list each time, marking the link that equals the current one, and every item's
 * click goes to Button_Click. Button_Click raises the selection event with the clicked link and
 * closes the popup. Handlers for that event are added and removed with a lock-free
 * compare-and-swap loop.
 */
using Views;
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using System.Linq;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

/// <summary>
/// Represents a popup that lists server links to choose from.
/// </summary>
internal sealed class ServerLinkPopup : Popup
{
    readonly StackPanel itemsPanel;
    /// <summary>
    /// Multicast delegate changed only through AddSelectionHandler and RemoveSelectionHandler.
    /// </summary>
    private ObjectEventHandler<ServerLink> serverEvent;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerLinkPopup"/> class.
    /// </summary>
    public ServerLinkPopup()
    {
        // Caps the popup height; longer lists scroll vertically inside the scroller built below.
        this.MaxHeight = 300;
        System.Windows.Controls.Orientation orientation = Orientation.Vertical;
        this.itemsPanel = ControlFactory.CreateStackPanel(
            orientation,
            null,
            (Brush)this.FindResource("MorphBackgroundHighlightBrush"),
            System.Windows.HorizontalAlignment.Stretch,
            System.Windows.VerticalAlignment.Stretch);
        Border childContent = ControlFactory.CreateBorder(
            ControlFactory.CreateContentScroller(
                this.itemsPanel,
                false,
                null,
                ScrollBarVisibility.Disabled,
                ScrollBarVisibility.Auto,
                (Brush)this.FindResource("MorphBackgroundHighlightBrush")),
            "MorphBackgroundHighlightBrush",
            ResourceStrings.ResolveString(548603512),
            null,
            null,
            null,
            null);
        this.Child = childContent;
        // Closes the popup when the user clicks outside it.
        this.StaysOpen = false;
        return;
    }

    public void ShowLinks(ServerLinkCollection items, ServerLink serverLink)
    {
        // Cleared first so repeated calls do not pile up old items; a null or empty collection
        // leaves the popup empty.
        this.itemsPanel.Children.Clear();
        if (CollectionUtil.IsListNullOrEmpty(items))
        {
            return;
        }

        foreach (ServerLink item in items)
        {
            ServerLinkView btn = new ServerLinkView();
            btn.SetServerLink(item);
            // Uses Equals, so an item counts as current when it equals the passed link, not only
            // when it is the same object.
            if (item.Equals(serverLink))
            {
                btn.IsSelected = true;
            }
            btn.Click += this.Button_Click;

            this.itemsPanel.Children.Add(btn);
        }
        return;
    }

    void Button_Click(object sender, RoutedEventArgs e)
    {
        ServerLink serverLink = ((ServerLinkView)sender).GetServerLink();
        // A view without a link closes the popup without raising the event.
        if (serverLink != null)
        {
            this.RaiseServerLinkSelected(serverLink);
        }

        this.IsOpen = false;
    }

    public void AddSelectionHandler(ObjectEventHandler<ServerLink> handler)
    {
        ObjectEventHandler<ServerLink> objectEventHandler;
        ObjectEventHandler<ServerLink> checkHandler = this.serverEvent;
        do
        {
            objectEventHandler = checkHandler;
            ObjectEventHandler<ServerLink> combined = (ObjectEventHandler<ServerLink>)Delegate.Combine(objectEventHandler, handler);
            // Swaps in the combined delegate only if no other thread changed the field since it
            // was read; otherwise the loop retries with the new value.
            checkHandler = Interlocked.CompareExchange(ref this.serverEvent, combined, objectEventHandler);
        }
        while (checkHandler != objectEventHandler);
    }

    public void RemoveSelectionHandler(ObjectEventHandler<ServerLink> handler)
    {
        ObjectEventHandler<ServerLink> objectEventHandler;
        ObjectEventHandler<ServerLink> checkHandler = this.serverEvent;
        do
        {
            objectEventHandler = checkHandler;
            ObjectEventHandler<ServerLink> removed = (ObjectEventHandler<ServerLink>)Delegate.Remove(objectEventHandler, handler);
            // Same retry loop as adding; removing a handler that was never added leaves the
            // delegate unchanged.
            checkHandler = Interlocked.CompareExchange(ref this.serverEvent, removed, objectEventHandler);
        }
        while (checkHandler != objectEventHandler);
    }

    protected void RaiseServerLinkSelected(ServerLink sender)
    {
        // Passes the popup as the sender and the chosen link as the event argument.
        this.serverEvent?.Invoke(this, new ObjectEventArgs<ServerLink>(sender));
    }
}
