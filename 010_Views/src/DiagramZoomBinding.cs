/*
 * Connects one UI element to the control-group change mechanism under a command name. After the
 * base binding runs, it subscribes to ZoomLevelChanged on each DiagramZoomControl among its
 * controls and skips any other elements. Each zoom change is passed on through OnChanged with the
 * new zoom level wrapped in ObjectEventArgs. UnbindControlEvents detaches the same handler, so
 * binding and unbinding should be called in pairs.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Workflow.ModuleDiagram;

internal sealed class DiagramZoomBinding : ControlGroup
{
    /// <summary>
    /// The binding of a command name to one control (the command managers register it so).
    /// </summary>
    public DiagramZoomBinding(string name, UIElement control)
        : base(name, new System.Collections.Generic.List<UIElement> { control })
    {
    }

    protected override void BindControlEvents()
    {
        base.BindControlEvents();
        // A null or empty control list skips the subscription loop, but the base binding above has
        // already run.
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            foreach (UIElement element in this.GetControls())
            {
                DiagramZoomControl zoomControl = element as DiagramZoomControl;
                if (zoomControl != null)
                {
                    zoomControl.ZoomLevelChanged += new EventHandler(OnZoomLevelChanged);
                }
            }

        }
    }

    public override void UnbindControlEvents()
    {
        base.UnbindControlEvents();
        if (!CollectionUtil.IsListNullOrEmpty(this.GetControls()))
        {
            foreach (UIElement element in this.GetControls())
            {
                DiagramZoomControl zoomControl = element as DiagramZoomControl;
                if (zoomControl != null)
                {
                    // A new EventHandler still removes the earlier subscription, because .NET
                    // compares delegates by target and method rather than by instance.
                    zoomControl.ZoomLevelChanged -= new EventHandler(OnZoomLevelChanged);
                }
            }

        }
    }

    private void OnZoomLevelChanged(object sender, System.EventArgs e)
    {
        // The cast is safe only because this handler is attached solely to DiagramZoomControl
        // instances in BindControlEvents.
        DiagramZoomControl control = (DiagramZoomControl)sender;
        OnChanged(new ObjectEventArgs(control.ZoomLevel));
    }
}
