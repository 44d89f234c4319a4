/*
 * Shows errors in a runtime event panel. Errors from a completed action, or a single exception
 * wrapped as an Error with a null second argument, are passed to ShowEvents. For each event the
 * base panel asks CreateControlFor for a control. Each ErrorPanel built there is wired so that its
 * double-click notification is raised again through this object's own errorHandlers delegate, so
 * one subscriber on this panel hears from every error row.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Views;

namespace App.Controls;

internal sealed class ActionErrorSource : RuntimeEventPanel
{
    /// <summary>
    /// Multicast delegate holding the subscribers. It changes only through the compare-and-swap
    /// loops in AddErrorHandler and RemoveErrorHandler, and FireOnPackageDoubleClick reads it once
    /// for each raise.
    /// </summary>
    private ObjectEventHandler<Tuple<Error, Project>> errorHandlers;

    public ActionErrorSource()
    {
    }

    public void OnActionCompleted(ActionBase action)
    {
        var errors = action.GetErrors();
        // GetErrors returns an Error[], which passes as a sequence of RuntimeEvent by array
        // covariance.
        ShowEvents(errors);
    }

    public void OnException(Exception err)
    {
        ShowEvents(new SingleItemList<RuntimeEvent>(new Error(err, null)));
    }

    protected override RuntimeEventPanelBase CreateControlFor(RuntimeEvent action, ErrorDisplayTarget viewItem, Project project, string instanceResult)
    {
        var errorItem = new ErrorPanel(action as Error, viewItem, project, instanceResult);
        // Each new row forwards its double-click to OnPackageDoubleClick, which passes the same
        // event args on to errorHandlers.
        errorItem.AddErrorHandler(OnPackageDoubleClick);
        return errorItem;
    }

    private void OnPackageDoubleClick(object sender, ObjectEventArgs<Tuple<Error, Project>> e)
    {
        FireOnPackageDoubleClick(e);
    }

    public void AddErrorHandler(ObjectEventHandler<Tuple<Error, Project>> listener)
    {
        ObjectEventHandler<Tuple<Error, Project>> current = errorHandlers;
        ObjectEventHandler<Tuple<Error, Project>> compare;
        // Compare-and-swap retry: the combined delegate is stored only if errorHandlers still
        // equals the value it was built from. If another thread changed the field in the meantime,
        // CompareExchange returns the newer value and the loop rebuilds from it, so a concurrent
        // subscription is not overwritten.
        do
        {
            compare = current;
            ObjectEventHandler<Tuple<Error, Project>> combination = (ObjectEventHandler<Tuple<Error, Project>>)Delegate.Combine(compare, listener);
            current = System.Threading.Interlocked.CompareExchange(ref errorHandlers, combination, compare);
        } while (current != compare);
    }

    public void RemoveErrorHandler(ObjectEventHandler<Tuple<Error, Project>> listener)
    {
        ObjectEventHandler<Tuple<Error, Project>> current = errorHandlers;
        ObjectEventHandler<Tuple<Error, Project>> compare;
        // Uses the same retry scheme as AddErrorHandler. When the last listener is removed,
        // Delegate.Remove returns null, which leaves errorHandlers null again.
        do
        {
            compare = current;
            ObjectEventHandler<Tuple<Error, Project>> combination = (ObjectEventHandler<Tuple<Error, Project>>)Delegate.Remove(compare, listener);
            current = System.Threading.Interlocked.CompareExchange(ref errorHandlers, combination, compare);
        } while (current != compare);
    }

    protected void FireOnPackageDoubleClick(ObjectEventArgs<Tuple<Error, Project>> e)
    {
        // The null-conditional reads the field once, so the check and the call see the same
        // delegate.
        errorHandlers?.Invoke(this, e);
    }
}
