using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using System;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    ///     processes all events that are - or could be - errors, warnings, and diagnostic messages: Exceptions,
    ///     and any Error objects that are collected while an Action has been run.
    /// </summary>
    internal sealed class ErrorReporter : RuntimeEventPanelBase
    {
        /// <summary>
        /// Multicast delegate built with Delegate.Combine and Delegate.Remove; null when nobody is
        /// subscribed.
        /// </summary>
        private ObjectEventHandler<Tuple<Error, Project>> _OnProcessedAnyError;

        /// <summary>
        /// create a new instance
        /// </summary>
        public ErrorReporter() { }

        /// <summary>
        /// add the errors of the action to the UI objects owned by the app.
        /// </summary>
        /// <param name="context">the action whose errors are processed</param>
        public void ReportActionErrors(ActionBase context)
        {
            var errors = context.GetErrors();
            this.SetEvents(errors);
        }

        /// <summary>
        /// add the exception to the UI objects owned by the app.
        /// </summary>
        public void ReportException(Exception ex)
        {
            // An exception is wrapped as one Error with no location, so it goes through the same
            // view path as action errors.
            this.SetEvents(new[] { new Error(ex, null) });
        }

        /// <summary>
        /// Turn an event into an error view that can be shown in the UI.
        /// </summary>
        protected override ErrorViewBase CreateEventView(RuntimeEvent runtimeEvent, LauncherPanel panel, Project segment, string rowColAbbrev)
        {
            // The event is cast to Error; any other RuntimeEvent type arrives here as null.
            var errMsg = new ErrorView(runtimeEvent as Error, panel, segment, rowColAbbrev);
            // Each view reports back when it has been processed, and that is passed on to the
            // subscribers of this reporter.
            errMsg.OnProcessed(this.OnProcessedErrorMessage);
            return errMsg;
        }

        /// <summary>
        /// pass the processed error message on to the subscribers
        /// </summary>
        /// <param name="sender">the sending error message</param>
        /// <param name="e">the error and its project</param>
        private void OnProcessedErrorMessage(object sender, ObjectEventArgs<Tuple<Error, Project>> e)
        {
            this.RaiseErrorEvent(e);
        }

        /// <summary>
        /// Event - raised when this object has processed any error, warning, or diagnostic message. 
        /// </summary>
        /// <param name="handler">a handler that is interested in the processed error event</param>
        public void AddErrorHandler(ObjectEventHandler<Tuple<Error, Project>> handler)
        {
            this._OnProcessedAnyError = (ObjectEventHandler<Tuple<Error, Project>>)Delegate.Combine(this._OnProcessedAnyError, handler);
        }

        /// <summary>
        /// Unsubscribe from the processed error event
        /// </summary>
        /// <param name="handler">the handler that should be removed</param>
        public void RemoveErrorHandler(ObjectEventHandler<Tuple<Error, Project>> handler)
        {
            // Removing a handler that was never added leaves the list unchanged.
            this._OnProcessedAnyError = (ObjectEventHandler<Tuple<Error, Project>>)Delegate.Remove(this._OnProcessedAnyError, handler);
        }

        /// <summary>
        /// Raise the processed error event
        /// </summary>
        /// <param name="e">the processed error event args</param>
        protected void RaiseErrorEvent(ObjectEventArgs<Tuple<Error, Project>> e)
        {
            // The delegate field is read once, so a handler removed during the call does not cause
            // a null invoke.
            this._OnProcessedAnyError?.Invoke(this, e);
        }
    }
}
