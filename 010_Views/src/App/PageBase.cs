/*
 * Base for property pages that edit an action: a page keeps the action and its PropertyContainer,
 * fills its controls in ShowProperties and reports user edits through a changed event. Edit
 * subscriptions pass the Children of a Grid or StackPanel content to EffectFactory.bdq or bdr
 * together with RaiseChanged. While a subclass fills controls, ShowProperties drops those
 * subscriptions and sets suppressNotifications, so programmatic values raise no changed event and
 * HandlePropertyChange ignores change sets. Subclasses override the empty virtual hooks for
 * showing, validating, applying and reverting.
 */
namespace App {
  internal abstract class PageBase : System.Windows.Controls.UserControl, System.IDisposable
  {
    private PropertyContainer container;
    private Morph.CSContracts.Actions.ActionBase action;
    /// <summary>
    /// While true, HandlePropertyChange drops every change set; subclasses can set it too.
    /// </summary>
    protected bool suppressNotifications;
    private System.EventHandler changed;
    
    public PageBase()
    {
    }
    
    public virtual PropertyContainer Container {
      get {
        return container;
      }
      set {
        container = value;
      }
    }
    
    public Morph.CSContracts.Actions.ActionBase GetAction()
    {
      return action;
    }
    
    public void SetAction(Morph.CSContracts.Actions.ActionBase e)
    {
      action = e;
    }
    
    public void ShowProperties()
    {
      // Unsubscribe before filling and resubscribe after, so values written by
      // ShowPropertiesOverride are not reported as edits.
      suppressNotifications = true;
      UnsubscribePropertyChanged();
      ShowPropertiesOverride();
      SubscribePropertyChanged();
      suppressNotifications = false;
      // Runs after subscriptions are restored, so control changes made here do raise the changed
      // event.
      AfterShowProperties();
    }
    
    public void HandlePropertyChange(ChangeSet e)
    {
      if(! suppressNotifications)
      {
        GetPropertyChangesOverride(e);
      }
    }
    
    public virtual void ShowPropertiesOverride()
    {}
    
    public virtual void AfterShowProperties()
    {}
    
    public virtual void Apply()
    {}
    
    public virtual bool Validate()
    {
      return true;
    }
    
    public virtual bool ValidateRelativePath()
    {
      return true;
    }
    
    public virtual void GetPropertyChangesOverride(ChangeSet e)
    {}
    
    public virtual void Revert()
    {}
    
    public virtual void BeforeApplyRevertDialog()
    {}
    
    public virtual void SetInitialFocus()
    {}
    
    /// <summary>
    /// Only drops the edit subscriptions; the action, container and changed handlers stay set.
    /// </summary>
    public virtual void Dispose()
    {
      UnsubscribePropertyChanged();
    }
    
    public virtual bool HasExtender {
      get {
        return false;
      }
    }
    
    public virtual void ShowExtender(bool e)
    {
      /* There is no default */
    }
    
    public virtual string ShowExtenderText {
      get {
        return ResourceStrings.auk(-1152372176);
      }
    }
    
    public virtual string HideExtenderText {
      get {
        return ResourceStrings.auk(-1152372155);
      }
    }
    
    public virtual int ExtenderButtonWidth {
      get {
        return 100;
      }
    }
    
    protected virtual void SubscribePropertyChanged()
    {
      // Any other content, or null, subscribes nothing, so such a page raises no changed event
      // unless it overrides both subscribe methods.
      if(this.Content is System.Windows.Controls.Grid)
      {
        System.Windows.Controls.Grid e = (System.Windows.Controls.Grid) this.Content;
        SubscribeItems(e.Children);
      }
      else
      {
        if(this.Content is System.Windows.Controls.StackPanel)
        {
          System.Windows.Controls.StackPanel s = (System.Windows.Controls.StackPanel) this.Content;
          SubscribeItems(s.Children);
        }
      }
    }
    
    protected virtual void UnsubscribePropertyChanged()
    {
      if(this.Content is System.Windows.Controls.Grid)
      {
        System.Windows.Controls.Grid e = (System.Windows.Controls.Grid) this.Content;
        UnsubscribeItems(e.Children);
      }
      else
      {
        if(this.Content is System.Windows.Controls.StackPanel)
        {
          System.Windows.Controls.StackPanel s = (System.Windows.Controls.StackPanel) this.Content;
          UnsubscribeItems(s.Children);
        }
      }
    }
    
    protected void SubscribeItems(System.Collections.IEnumerable e)
    {
      EffectFactory.bdq(e, new System.Action<System.EventArgs>(RaiseChanged));
    }
    
    protected void UnsubscribeItems(System.Collections.IEnumerable e)
    {
      EffectFactory.bdr(e, new System.Action<System.EventArgs>(RaiseChanged));
    }
    
    public string GetDisplayName()
    {
      // Needs an action: with none set, calling GetType on null throws NullReferenceException.
      return Morph.CSContracts.Util.ContractsUtil.GetDisplayName(((object) GetAction()).GetType());
    }
    
    public Morph.CSContracts.Project GetProject()
    {
      // Project and module both come from Container, so it must be set first.
      return Container.mrc();
    }
    
    public Morph.CSContracts.Module GetModule()
    {
      return Container.mrd();
    }
    
    protected System.Collections.Generic.IEnumerable<string> GetFirstInputValues(string e)
    {
      // Reads from the action's FirstInput, so an action must be set here too.
      return EffectFactory.bdp(GetAction().FirstInput, e);
    }

    protected void SetItemValue(System.Windows.Controls.ItemsControl e, object s, string v)
    {
      LayoutHelper.izc(e, s, v);
    }

    protected void SetItemValue(System.Windows.Controls.ItemsControl e, int s, string v)
    {
      LayoutHelper.izc(e, s, v);
    }
    
    /// <summary>
    /// Same CompareExchange retry loop as the other handler lists in these pages.
    /// </summary>
    public void AddChangedHandler(System.EventHandler e)
    {
      System.EventHandler s = changed;
      System.EventHandler v;
      do
      {
        v = s;
        System.EventHandler @as = (System.EventHandler) System.Delegate.Combine(v, e);
        s = System.Threading.Interlocked.CompareExchange(ref changed, @as, v);
      } while (s != v);
    }
    
    public void RemoveChangedHandler(System.EventHandler e)
    {
      System.EventHandler s = changed;
      System.EventHandler v;
      do
      {
        v = s;
        System.EventHandler @as = (System.EventHandler) System.Delegate.Remove(v, e);
        s = System.Threading.Interlocked.CompareExchange(ref changed, @as, v);
      } while (s != v);
    }
    
    /// <summary>
    /// The page is the sender; with no handlers registered nothing is invoked.
    /// </summary>
    protected virtual void RaiseChanged(System.EventArgs e)
    {
      changed?.Invoke(this, e);
    }
  }
}
