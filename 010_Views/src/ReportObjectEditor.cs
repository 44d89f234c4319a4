/*
 * Serves as the base for editors of one report object in the report designer's property area, and
 * picks the concrete editor from the object's runtime type. Edits flow through SetProperty or
 * SetPropertyValue, which push an undo entry, write the value by reflection and then redraw the
 * matching object on the design surface. The host panel must be set before the work area, project,
 * module or designer can be reached; until then those getters return null. Subclasses fill their
 * fields in ShowPropertiesOverride and raise the value-changed, committed and cancelled events to
 * listeners registered through the Add/Remove pairs.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Workflow.WorkArea;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;

/// <summary>
/// Base class for property control on the report designer WorkAreaTabControl.
/// </summary>
internal abstract class ReportObjectEditor : UserControl
{
    /// <summary>
    /// True only while RefreshProperties repopulates the fields, so change handlers can check
    /// IsUpdating and skip changes caused by the refresh rather than by the user.
    /// </summary>
    private bool _isUpdating;
    private Views.ReportObjectPanel2 _host;
    private event EventHandler ValueChanged;
    private event EventHandler Committed;
    private event EventHandler Cancelled;

    public abstract string Title { get; }
    public abstract string MiniHelp { get; }
    public abstract ReportObject ReportObject { get; }
    public abstract void ShowPropertiesOverride();

    protected ReportObjectEditor()
    { }

    public bool IsUpdating()
    {
        return _isUpdating;
    }
    private void SetUpdating(bool value)
    {
        _isUpdating = value;
    }

    #region Outgoing Events
    public virtual bool CanShowProperties()
    {
        return true;
    }
    public virtual ImageSource Image
    {
        get { return PageLayoutHelper.GetImageByName(ReportObject.GetType().Name); }
    }
    public virtual void OnDeactivated()
    { }

    /// <summary>
    /// Activation reloads the fields so they show the object's current values.
    /// </summary>
    public virtual void OnActivated()
    {
        ShowPropertiesOverride();
    }
    #endregion

    #region Incoming Events
    public Views.ReportObjectPanel2 GetHost()
    {
        return _host;
    }
    public void SetHost(Views.ReportObjectPanel2 value)
    {
        _host = value;
    }
    public WorkAreaControl GetWorkAreaControl()
    {
        return GetHost()?.GetWorkArea();
    }
    public Project GetProject()
    {
        return GetWorkAreaControl()?.Project; // Can be null; e.g., on a global report property.
    }
    public Module GetModule()
    {
        return GetWorkAreaControl()?.Module; // Can be null; e.g., on a global report property.
    }
    public Morph.PdfReporting.ReportDesignerControl GetReportDesigner()
    {
        return GetWorkAreaControl()?.ReportTabControl.ReportDesigner();
    }
    #endregion

    public void RefreshProperties()
    {
        SetUpdating(true);
        ShowPropertiesOverride();
        SetUpdating(false);
    }

    public void SetProperty<TReportObject, TProperty>(Expression<Func<TReportObject, TProperty>> property, TProperty oldValue, TProperty newValue)
        where TReportObject : ReportObject
    {
        // Accepts only a lambda whose body is a plain member access, such as o => o.Name; any
        // other body shape, for example a method call, is rejected. Only the member name is used,
        // and it is applied to this editor's ReportObject, not to the lambda's parameter.
        var member = property.Body as MemberExpression;
        if (member == null)
        {
            throw new ArgumentException(ResourceStrings.ResolveString(548523414), ResourceStrings.ResolveString(548523434));
        }
        SetPropertyValue(ReportObject, member.Member.Name, oldValue, newValue);
    }

    public void SetPropertyValue<TProp>(object target, string propertyName, TProp oldValue, TProp newValue)
    {
        // The undo entry is recorded before the value is written and is skipped when old and new
        // values are equal, though the write and the redraw still happen.
        RecordChange(target, propertyName, oldValue, newValue);
        ReflectionUtil.SetPropertyValue(target, propertyName, newValue);
        RefreshObjectControl();
    }

    private void RecordChange(object target, string propertyName, object oldValue, object newValue)
    {
        if (Equals(oldValue, newValue)) { return; }

        var changes = new NamedItemCollection(target);
        changes.AddItem(propertyName, oldValue, newValue);
        Loggers.Ui.Debug(ResourceStrings.ResolveString(548523359) + ReportObject.DisplayName + ResourceStrings.ResolveString(548609287) +
            StringUtil.JoinStringList(changes.SelectNames(), ResourceStrings.ResolveString(548612233)));
        UndoRedoManager.Push(new NavigationCommand(changes, null));
    }

    public void RefreshObjectControl()
    {
        // Redraws only in extensions mode and when a report designer exists. Otherwise the edit
        // still lands on the object, but the design surface is left as it is.
        if (GetWorkAreaControl()?.ExtensionsMode != true || GetReportDesigner() == null) { return; }

        GetReportDesigner().FindObjectControlByReportObject(ReportObject)?.Refresh();
    }

    public void AddValueChanged(EventHandler handler)
    {
        ValueChanged += handler;
    }
    public void RemoveValueChanged(EventHandler handler)
    {
        ValueChanged -= handler;
    }
    public void AddCommitted(EventHandler handler)
    {
        Committed += handler;
    }
    public void RemoveCommitted(EventHandler handler)
    {
        Committed -= handler;
    }
    public void AddCancelled(EventHandler handler)
    {
        Cancelled += handler;
    }
    public void RemoveCancelled(EventHandler handler)
    {
        Cancelled -= handler;
    }

    protected virtual void OnValueChanged(EventArgs e)
    {
        ValueChanged?.Invoke(this, e);
    }
    protected virtual void OnCommitted(EventArgs e)
    {
        Committed?.Invoke(this, e);
    }
    protected virtual void OnCancelled(EventArgs e)
    {
        Cancelled?.Invoke(this, e);
    }

    public static ReportObjectEditor CreatePropertiesControl(ReportObject ro)
    {
        ReportObjectEditor propertyControl = null;
        // The first matching case wins. Any other report object type gives null, so callers must
        // handle having no editor.
        switch (ro)
        {
            case ReportText t:
            {
                propertyControl = new Views.ReportTextEditor(t);

                break;
            }
            case ReportTitle t:
            {
                propertyControl = new Views.ReportTitleView(t);

                break;
            }
            case ReportImage t:
            {
                propertyControl = new Morph.PdfReporting.ReportImagePropertiesControl(t);

                break;
            }
            case ReportTable t:
            {
                propertyControl = new Views.ReportTableEditor(t);

                break;
            }
        }

        return propertyControl;
    }
}
