/*
 * Displays errors from an action or an exception as runtime events, building an ErrorPanel for
 * each one and passing each panel's raised errors to subscribers of ReportingCompleted.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;

namespace Views
{
    internal sealed class ErrorReporter : RuntimeEventPanel
    {
        public void ReportActionErrors(ActionBase action)
        {
            Error[] errors = action.GetErrors();
            ShowEvents(errors);
        }

        public void ReportException(Exception exception)
        {
            // The exception is wrapped as a single Error, with null as its second argument, so it
            // goes through the same ShowEvents path as action errors.
            ShowEvents(new SingleItemList<RuntimeEvent>(new Error(exception, null)));
        }

        protected override RuntimeEventPanelBase CreateControlFor(RuntimeEvent report, ErrorDisplayTarget target, Project p, string integrationName)
        {
            // The `as` cast gives null when the event is not an Error.
            ErrorPanel panel = new ErrorPanel(report as Error, target, p, integrationName);
            panel.AddErrorHandler(new ObjectEventHandler<Tuple<Error, Project>>(OnErrorRaised));
            return panel;
        }

        private void OnErrorRaised(object sender, ObjectEventArgs<Tuple<Error, Project>> e)
        {
            RaiseErrorEvent(e);
        }

        public event ObjectEventHandler<Tuple<Error, Project>> ReportingCompleted;

        protected void RaiseErrorEvent(ObjectEventArgs<Tuple<Error, Project>> e)
        {
            // With no subscribers, the null-conditional call does nothing.
            ReportingCompleted?.Invoke(this, e);
        }
    }
}
