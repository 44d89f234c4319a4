/*
 * Shows one link and a list, and turns clicks into callbacks to registered listeners. Clicking the
 * link reads its Guid tag and fetches that catalog item asynchronously, parented to the owning
 * window. A non-null result goes to the item listeners. Clicking the close control passes the
 * current tag, which may be null, to the Guid listeners. Each kind of listener is held in its own
 * multicast delegate field, changed through compare-and-swap loops so that concurrent adds and
 * removes are not lost.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
namespace Views;
internal sealed partial class CatalogItemPicker
    : UserControl
{
    /// <summary>
    /// Multicast handler for fetched catalog items; null while nobody listens.
    /// </summary>
    private ObjectEventHandler<CatalogItem> v_ClickItemAction;
    /// <summary>
    /// Multicast handler for close clicks; null while nobody listens.
    /// </summary>
    private ObjectEventHandler<Guid?> v_ClickCloseAction;
    public CatalogItemPicker()
    {
        InitializeComponent();
    }
    public string GetLinkText()
    {
        return decoratedLink.LinkText;
    }
    public void SetLinkText(string value)
    {
        // A null or empty value falls back to "Open", so this setter never leaves the link blank.
        decoratedLink.LinkText = string.IsNullOrEmpty(value) ? "Open" : value;
    }
    public Guid? GetLinkTag()
    {
        // The tag must hold a boxed Guid or nothing; nothing unboxes to null.
        return (Guid?)decoratedLink.Tag;
    }
    public void SetLinkTag(Guid? value)
    {
        decoratedLink.Tag = value;
    }
    public IEnumerable GetItems()
    {
        return linkListControl.ItemsSource;
    }
    public void SetItems(IEnumerable value)
    {
        linkListControl.ItemsSource = value;
    }
    private async void decoratedLink_Click(object sender, RoutedEventArgs e)
    {
        // The window is looked up before the await so the catalog lookup can be parented to it.
        var x_Win = Window.GetWindow(this);
        // Clicking a link whose tag was set to null does nothing.
        if (!(((LinkTextBlock)sender).Tag is Guid x_Id))
        {
            return;
        }
        // A null result raises no event.
        CatalogItem x_CatalogItem = await CatalogOperations.GetItemAsync(x_Id, true, true, false, false, x_Win);
        if (x_CatalogItem != null)
        {
            RaiseCatalogItemChanged(new ObjectEventArgs<CatalogItem>(x_CatalogItem));
        }
    }
    private void linkCloseControl_Click(object sender, RoutedEventArgs e)
    {
        // Unlike the link click, which stops on a null tag, closing reports the tag even when it
        // is null.
        RaiseGuidChanged(new ObjectEventArgs<Guid?>(GetLinkTag()));
    }
    public void AddCatalogItemListener(ObjectEventHandler<CatalogItem> value)
    {
        // Lock-free add: build a combined delegate from the value read, and store it only if the
        // field still holds that value. If another thread added B in between, CompareExchange
        // returns the list containing B and the loop combines again onto it.
        ObjectEventHandler<CatalogItem> v_EventHandler = this.v_ClickItemAction;
        ObjectEventHandler<CatalogItem> v_PreviousHandler;
        do
        {
            v_PreviousHandler = v_EventHandler;
            ObjectEventHandler<CatalogItem> v_NewHandler = (ObjectEventHandler<CatalogItem>)Delegate.Combine(v_PreviousHandler, value);
            v_EventHandler = System.Threading.Interlocked.CompareExchange(ref this.v_ClickItemAction, v_NewHandler, v_PreviousHandler);
        }
        while (v_EventHandler != v_PreviousHandler);
    }
    public void RemoveCatalogItemListener(ObjectEventHandler<CatalogItem> value)
    {
        ObjectEventHandler<CatalogItem> v_EventHandler = this.v_ClickItemAction;
        ObjectEventHandler<CatalogItem> v_PreviousHandler;
        do
        {
            v_PreviousHandler = v_EventHandler;
            // Removing a handler that is not registered leaves the list unchanged; removing the
            // last one yields null, which the raise methods allow for.
            ObjectEventHandler<CatalogItem> v_NewHandler = (ObjectEventHandler<CatalogItem>)Delegate.Remove(v_PreviousHandler, value);
            v_EventHandler = System.Threading.Interlocked.CompareExchange(ref this.v_ClickItemAction, v_NewHandler, v_PreviousHandler);
        }
        while (v_EventHandler != v_PreviousHandler);
    }
    public void AddGuidListener(ObjectEventHandler<Guid?> value)
    {
        ObjectEventHandler<Guid?> v_EventHandler = this.v_ClickCloseAction;
        ObjectEventHandler<Guid?> v_PreviousHandler;
        do
        {
            v_PreviousHandler = v_EventHandler;
            ObjectEventHandler<Guid?> v_NewHandler = (ObjectEventHandler<Guid?>)Delegate.Combine(v_PreviousHandler, value);
            v_EventHandler = System.Threading.Interlocked.CompareExchange(ref this.v_ClickCloseAction, v_NewHandler, v_PreviousHandler);
        }
        while (v_EventHandler != v_PreviousHandler);
    }
    public void RemoveGuidListener(ObjectEventHandler<Guid?> value)
    {
        ObjectEventHandler<Guid?> v_EventHandler = this.v_ClickCloseAction;
        ObjectEventHandler<Guid?> v_PreviousHandler;
        do
        {
            v_PreviousHandler = v_EventHandler;
            ObjectEventHandler<Guid?> v_NewHandler = (ObjectEventHandler<Guid?>)Delegate.Remove(v_PreviousHandler, value);
            v_EventHandler = System.Threading.Interlocked.CompareExchange(ref this.v_ClickCloseAction, v_NewHandler, v_PreviousHandler);
        }
        while (v_EventHandler != v_PreviousHandler);
    }
    private void RaiseCatalogItemChanged(ObjectEventArgs<CatalogItem> e)
    {
        // The null-conditional call reads the field once, so a removal racing with this line
        // cannot cause a call on null.
        this.v_ClickItemAction?.Invoke(this, e);
    }
    private void RaiseGuidChanged(ObjectEventArgs<Guid?> e)
    {
        this.v_ClickCloseAction?.Invoke(this, e);
    }
}
