/*
 * Acts as the abstract WPF base for controls that edit one parameter. SetParameter stores the
 * parameter and has the subclass fill its UI through ShowProperties. A host then uses Apply,
 * HasChanges and the virtual hooks to check and commit the edit. Subclasses call OnChanged to
 * notify the handlers registered through AddChanged.
 */
#region Imports
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
#endregion
#region Types
/// <summary>
/// Base class of the controls that edit a parameter.
/// </summary>
internal abstract class ParameterEditor2 : UserControl
{
    #region Fields
    private ParameterBase m_Parameter;
    private EventHandler m_Changed;
    #endregion
    #region Constructors
    protected ParameterEditor2()
    {
    }
    #endregion
    #region Protected methods
    /// <summary>
    /// Populates the property page.
    /// </summary>
    /// <param name="param">The param.</param>
    public void SetParameter(ParameterBase param)
    {
        StoreParameter(param);
        // ShowProperties is skipped for null, so overrides can rely on a non-null parameter, but
        // the null is still stored.
        if (GetParameter() != null)
        {
            ShowProperties();
        }
    }

    /// <summary>
    /// The base ignores the passed action and always allows leaving.
    /// </summary>
    public virtual bool CanNavigateAway(Action F2Action)
    {
        return true;
    }

    public virtual void OnDeactivated()
    {
    }

    public virtual void OnParameterNameChanged(string value)
    {
    }
    #endregion
    #region Properties
    public ParameterBase GetParameter()
    {
        return m_Parameter;
    }

    private void StoreParameter(ParameterBase param)
    {
        m_Parameter = param;
    }

    /// <summary>
    /// There is no initializer, so this stays null until a host sets it.
    /// </summary>
    public virtual ParameterCollection Parameters { get; set; }

    public virtual string CurrentParameterName { get; set; } = string.Empty;

    public virtual string Value { get; set; } = string.Empty;

    public virtual string Title
    {
        get { return Localizer.Localize(ResourceStrings.ResolveString(548534314)); }
    }
    #endregion
    #region Methods
    /// <summary>
    /// Populates the property page's properties tool.
    /// </summary>
    public abstract void ShowProperties();

    public abstract void Apply();

    public virtual void OnContextChanged(ParameterEditor3 context)
    {
    }

    public virtual bool HasChanges(ParameterBase originalParameter)
    {
        // Compares with the != operator of the Value type. It throws NullReferenceException if no
        // parameter was set.
        return GetParameter().Value != originalParameter.Value;
    }

    public void AddChanged(EventHandler handler)
    {
        while (true)
        {
            var changed = m_Changed;
            var newEvent = (EventHandler)Delegate.Combine(changed, handler);
            // The combined delegate is swapped in only if no other thread replaced m_Changed since
            // it was read. Otherwise the loop reads again and retries, so a concurrent
            // subscription is not lost.
            if (Interlocked.CompareExchange(ref m_Changed, newEvent, changed) == changed)
            {
                break;
            }
        }
    }

    public void RemoveChanged(EventHandler handler)
    {
        while (true)
        {
            var changed = m_Changed;
            // Removing a handler that is not subscribed leaves the delegate unchanged, and the
            // swap still succeeds.
            var newEvent = (EventHandler)Delegate.Remove(changed, handler);
            if (Interlocked.CompareExchange(ref m_Changed, newEvent, changed) == changed)
            {
                break;
            }
        }
    }

    protected virtual void OnChanged(EventArgs e)
    {
        // Does nothing when no handler is subscribed.
        m_Changed?.Invoke(this, e);
    }
    #endregion
    #region UI Methods
    public static DockPanel CreateLabeledRow(FrameworkElement element)
    {
        DockPanel pnl = ControlFactory.CreateDockPanel(true, null, null);
        pnl.Children.Add(ControlFactory.CreateTextBlock(
            ResourceStrings.ResolveString(548617303),
            null,
            HorizontalAlignment.Stretch,
            VerticalAlignment.Center,
            false,
            false,
            false,
            null,
            null));
        // Overwrites the element's own margin to put a 10-unit gap between it and the label added
        // first.
        element.Margin = new Thickness(10, 0, 0, 0);
        pnl.Children.Add(element);
        return pnl;
    }
    #endregion
}
#endregion
