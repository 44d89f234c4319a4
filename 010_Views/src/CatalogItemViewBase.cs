/*
 * Base for the editor controls shown for a catalog item's result. It keeps the item and result
 * given to the constructor, offers overridable defaults for loading, title, description and
 * editing, and leaves Initialize, TryRun and Reset to subclasses. The static CreateForResult maps
 * a result type to a concrete subclass. Subscribers to optional string messages live in one
 * delegate field: AddStringHandler and RemoveStringHandler update it without a lock, and
 * OnOptionalMessageSent raises it.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Views;

internal abstract class CatalogItemViewBase : UserControl
{
    private CatalogItem _catalogItem;
    private CatalogResultBase _result;
    /// <summary>
    /// Multicast delegate of subscribers. It is null when there are none, which is why raising it
    /// uses a null-conditional call.
    /// </summary>
    private StringEventHandler _optionalMessageSent;

    /// <summary>
    /// The item and result are stored as given, with no null check. The private setters are the
    /// only writers, so both values stay fixed for the control's life.
    /// </summary>
    public CatalogItemViewBase(CatalogItem item, CatalogResultBase result)
    {
        this.SetCatalogItem(item);
        this.SetResult(result);
    }

    public CatalogItem GetCatalogItem()
    {
        return this._catalogItem;
    }

    private void SetCatalogItem(CatalogItem value)
    {
        this._catalogItem = value;
    }

    public CatalogResultBase GetResult()
    {
        return this._result;
    }

    private void SetResult(CatalogResultBase value)
    {
        this._result = value;
    }

    public virtual void Load()
    {
        // Do Nothing
    }

    public abstract void Initialize();

    public abstract bool TryRun(Action action);

    /// <summary>
    /// The defaults are an empty title and description, a SetTitle that ignores its input, and a
    /// CanEdit that returns false, so a subclass overriding none of them shows no text and is
    /// read-only.
    /// </summary>
    public virtual string GetTitle()
    {
        return string.Empty;
    }

    public virtual void SetTitle(string title)
    {
    }

    public virtual bool CanEdit()
    {
        return false;
    }

    public virtual string GetDescription()
    {
        return string.Empty;
    }

    public abstract void Reset();

    /// <summary>
    /// Lets go of what the editor holds when its window closes; the base holds nothing.
    /// </summary>
    public virtual void Release()
    {
    }

    /// <summary>
    /// Adds a handler with a compare-and-swap loop. It combines the handler into the delegate it
    /// last read and stores the result only if the field still holds that same delegate. If another
    /// thread changed the field meanwhile, CompareExchange returns the newer delegate and the loop
    /// retries from it.
    /// </summary>
    public void AddStringHandler(StringEventHandler value)
    {
        StringEventHandler handlerA = this._optionalMessageSent;
        StringEventHandler handlerB;
        do
        {
            handlerB = handlerA;
            StringEventHandler handlerC = (StringEventHandler)System.Delegate.Combine(handlerB, value);
            handlerA = Interlocked.CompareExchange(ref this._optionalMessageSent, handlerC, handlerB);
        } while ((object)handlerB != (object)handlerA);
    }

    /// <summary>
    /// Uses the same retry loop with Delegate.Remove. Removing a handler that was never added
    /// leaves the field unchanged, and removing the last one sets it to null.
    /// </summary>
    public void RemoveStringHandler(StringEventHandler value)
    {
        StringEventHandler handlerA = this._optionalMessageSent;
        StringEventHandler handlerB;
        do
        {
            handlerB = handlerA;
            StringEventHandler handlerC = (StringEventHandler)System.Delegate.Remove(handlerB, value);
            handlerA = Interlocked.CompareExchange(ref this._optionalMessageSent, handlerC, handlerB);
        } while ((object)handlerB != (object)handlerA);
    }

    protected virtual void OnOptionalMessageSent(StringEventArgs e)
    {
        // The field is read once, so a concurrent removal cannot slip a null in between the check
        // and the call.
        this._optionalMessageSent?.Invoke(this, e);
    }

    protected virtual void OnOptionalMessageSent(string optionalMessage)
    {
        OnOptionalMessageSent(new StringEventArgs(optionalMessage));
    }

    /// <summary>
    /// Picks the editor control for a result type: a pre-computed dataset, a web link, a
    /// remote folder and a state (a shared memory value) each have one. Other types give null (no editor).
    /// </summary>
    public static CatalogItemViewBase CreateForResult(CatalogItem item, CatalogResultType type, CatalogResultBase result)
    {
        switch (type)
        {
            case CatalogResultType.StaticDataset:
                return new DatasetFilePathEditor(item, result);
            case CatalogResultType.StaticUrl:
                return new UrlEditor(item, result);
            case CatalogResultType.RemoteFolder:
                return new FolderSourcePage(item, result);
            case CatalogResultType.State:
                return new SharedMemoryValueEditor(item, result);
            case CatalogResultType.TableauAsset:
                return new TableauAssetEditor(item, result);
            default:
                return null;
        }
    }
}
